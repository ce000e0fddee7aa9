/*
 * Holds static state shared by every Wrapper instance in the process: configuration, log settings,
 * the open database and matcher, and a cached template list whose arrays are indexed in parallel.
 */
using Suprema;

namespace SupremaWrapper
{
    public static class Propriedades
    {
        public static string conexaoDataBase { get; set; } = "";

        public static bool habilitarLog { get; set; } = false;

        public static string localLog { get; set; } = "";

        public static UFDatabase m_Database { get; set; } = null;

        public static UFMatcher m_Matcher { get; set; } = null;

        public static int timeOutIdentify { get; set; } = 5000;

        public static byte[][] templates { get; set; } = null;

        public static int[] templateSizeArray { get; set;} = null;

        /// <summary>
        /// Template loading treats zero as an empty cache and reloads.
        /// </summary>
        public static int templateNum { get; set; } = 0;

        public static int[] serialArray { get; set; } = null;

        public static string s_ultimoErro { get; set; } = "";
    }
}
