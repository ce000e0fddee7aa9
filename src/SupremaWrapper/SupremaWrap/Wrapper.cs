/*
 * Exposes Suprema fingerprint database and matcher operations to COM callers as integer status
 * codes, and keeps the failure text for UltimoErro. Each database or matcher operation logs, times
 * itself in a finally block and turns exceptions into -1. The lazy loaders CarregarDataBase,
 * CarregarMatcher and CarregarTemplates fill the shared state in Propriedades in that order,
 * because templates are read through the open database. After enrollment and removal,
 * InicializarConexao closes and reopens everything, so the cached template list matches the
 * database before the next identification.
 */
using Suprema;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.IO;

namespace SupremaWrapper
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM clients reach these
    /// methods only through ISupremaWrapper; the Guid is the class identity used at registration.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("280A0008-0D6A-4213-BD95-AE0870B7AED6")]
    [ComSourceInterfaces(typeof(IEventosSupremaWrapper))]
    public class Wrapper : ISupremaWrapper
    {
        #region funcionalidades

        /// <summary>
        /// Returns the message stored by the last failure. Successful calls do not clear it, so it
        /// may describe an earlier call. A null is replaced by an empty string so COM callers never
        /// receive null.
        /// </summary>
        public string UltimoErro()
        {
            if (Propriedades.s_ultimoErro == null)
                Propriedades.s_ultimoErro = "";

            return Propriedades.s_ultimoErro;
        }

        /// <summary>
        /// Forces a full reload: any open database is closed, then database, matcher and templates
        /// are loaded with recarregar true. This rebuilds the template cache even when it is
        /// already filled. Returns 0 on success and -1 on failure.
        /// </summary>
        public int InicializarConexao()
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            RegistrarLog("inicializar conexao");

            try
            {
                if (Propriedades.m_Database != null)
                {
                    RegistrarLog("conexão já aberta, fechando");
                    // The return value is ignored. If Close fails, the old database stays assigned
                    // and CarregarDataBase keeps it, the matcher is kept too, and only the
                    // templates are read again.
                    fecharConexao();
                }

                CarregarDataBase();
                CarregarMatcher();
                CarregarTemplates(true);

                return 0;
            }
            catch (Exception ex)
            {
                RegistrarLog("Erro em inicializarConexao - " + ex.Message);
                Propriedades.s_ultimoErro = ex.Message;
                return -1;
            }
            finally
            {
                sw.Stop();
                RegistrarLog("Inicializar conexao demorou " + sw.ElapsedMilliseconds.ToString() + " milisegundos");
            }
        }

        /// <summary>
        /// Close runs only when a database is open. The shared fields are cleared only after Close
        /// succeeds, so a failed Close leaves the connection and cache in place and returns -1.
        /// With nothing open, it just resets the cache and returns 0.
        /// </summary>
        public int fecharConexao()
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            RegistrarLog("Fechar conexão");

            try
            {
                if (Propriedades.m_Database != null)
                {
                    UFD_STATUS status = Propriedades.m_Database.Close();

                    if (status != UFD_STATUS.UFD_ERR_OK)
                        throw new Exception("falha ao executar Close - " + PegMotivoErro(status));
                }

                Propriedades.m_Database = null;
                Propriedades.m_Matcher = null;
                Propriedades.templates = null;
                Propriedades.templateSizeArray = null;
                Propriedades.templateNum = 0;
                Propriedades.serialArray = null;
                return 0;
            }
            catch (Exception ex)
            {
                RegistrarLog("Erro ao fechar - " + ex.Message);
                Propriedades.s_ultimoErro = ex.Message;
                return -1;
            }
            finally
            {
                sw.Stop();
                RegistrarLog("Fechar conexão demorou " + sw.ElapsedMilliseconds.ToString() + "milisegundos");
            }
        }

        /// <summary>
        /// Only stores the values. An already open database keeps its connection until the next
        /// close and reopen, while the timeout is read on each identification.
        /// </summary>
        public void ConfigurarConexao(string connectionString, int timeOutIdentificacaoEmMilisegundos)
        {
            Propriedades.timeOutIdentify = timeOutIdentificacaoEmMilisegundos;
            Propriedades.conexaoDataBase = connectionString;
        }

        /// <summary>
        /// Adds both templates for the user and finger; when AddData reports the finger as
        /// duplicated, it updates the existing record instead. After storing, InicializarConexao
        /// rebuilds the template cache so the new print can be identified.
        /// </summary>
        public int CadastrarDigital(string userId, int fingerIndex, byte[] digital, int digitalLength, byte[] digital2, int digitalLength2)
        {
            bool cadastrou = false;

            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            RegistrarLog("Cadastrar digital codigo = " + userId);

            try
            {
                CarregarDataBase();

                UFD_STATUS status;
                string userdata = "";
                status = Propriedades.m_Database.AddData(userId, fingerIndex, digital, digitalLength, digital2, digitalLength2, userdata);

                // Only the duplicate status triggers the update. The update's status then goes
                // through the same check, so a failed update is reported with the AddData message.
                if (status == UFD_STATUS.UFD_ERR_DUPLICATED_FINGER)
                {
                    RegistrarLog("digital já cadastrada, vai dar update");
                    status = Propriedades.m_Database.UpdateDataByUserInfo(userId, fingerIndex, digital, digitalLength, digital2, digitalLength2, userdata);
                }

                if (status != UFD_STATUS.UFD_ERR_OK)
                    throw new Exception("Falha ao executar AddData - " + PegMotivoErro(status));

                // Set before the reload, so that once the record is stored any later exception
                // still returns 0 while its message goes to s_ultimoErro. The reload's own return
                // value is not checked.
                cadastrou = true;

                InicializarConexao();
                return 0;
            }
            catch (Exception ex)
            {
                RegistrarLog("Erro em Cadastrar digital - " + ex.Message);
                Propriedades.s_ultimoErro = ex.Message;
                if (cadastrou) return 0;
                return -1;
            }
            finally
            {
                sw.Stop();
                RegistrarLog("CadastrarDigital demorou " + sw.ElapsedMilliseconds.ToString() + " milisegundos ");
            }
        }

        /// <summary>
        /// Calls RemoveDataByUserID on the database already held in Propriedades, without calling
        /// CarregarDataBase first, then rebuilds the cache through InicializarConexao. Returns 0 on
        /// removal and -1 otherwise.
        /// </summary>
        public int ExcluirDigital(string userId)
        {
            bool excluiu = false;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            RegistrarLog("Excluir digital codigo = " + userId);

            try
            {
                UFD_STATUS status = Propriedades.m_Database.RemoveDataByUserID(userId);

                if (status == UFD_STATUS.UFD_ERR_OK)
                {
                    // As in CadastrarDigital, this flag keeps the result at 0 if anything after
                    // the removal throws.
                    excluiu = true;
                    InicializarConexao();
                    return 0;
                }

                throw new Exception("Erro executando RemoveDataByUserID - " + PegMotivoErro(status));
            }
            catch (Exception ex)
            {
                RegistrarLog("Erro em ExcluirDigital - " + ex.Message);
                Propriedades.s_ultimoErro = ex.Message;
                if (excluiu) return 0;
                return -1;
            }
            finally
            {
                sw.Stop();
                RegistrarLog("Excluirdigital demorou " + sw.ElapsedMilliseconds.ToString() + " milisegundos ");
            }
        }

        /// <summary>
        /// Converts the numeric code to its decimal text and uses it as the user ID, so codigo 42
        /// is looked up as "42". Returns 1 when GetDataByUserInfo gives a non-zero count in
        /// nrRegistros, 0 when the count is zero, and -1 on any error.
        /// </summary>
        public int DigitalJaCadastrada(int codigo)
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            RegistrarLog("Existe digital - codigo = " + codigo.ToString());

            try
            {
                int nrRegistros;
                byte[] template1 = null;
                byte[] template2 = null;
                int template2Size;
                string userData;

                CarregarDataBase();
                CarregarMatcher();
                // The template cache is loaded here only if it is empty; this lookup does not read
                // it.
                CarregarTemplates(false);

                string userId = codigo.ToString();
                RegistrarLog("userId eh " + userId);

                UFD_STATUS status = Propriedades.m_Database.GetDataByUserInfo(userId, 1, template1, out nrRegistros, 
                    template2, out template2Size, out userData);

                if (status != UFD_STATUS.UFD_ERR_OK)
                    throw new Exception("Erro ao executar GetDataByUserInfo - " + PegMotivoErro(status));

                if (nrRegistros == 0) return 0;

                return 1;
            }
            catch (Exception ex)
            {
                RegistrarLog("Erro em DigitalJaCadastrada - " + ex.Message);
                Propriedades.s_ultimoErro = ex.Message;
                return -1;
            }
            finally
            {
                sw.Stop();
                RegistrarLog("Existe digital demorou " + sw.ElapsedMilliseconds.ToString() + " milisegundos ");
            }
        }

        /// <summary>
        /// Matches a scanned template against the cached list. Returns the matched user's ID parsed
        /// as an int, 0 when nothing matches, and -1 on error.
        /// </summary>
        public int IdentificarDigital(byte[] digital)
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            RegistrarLog("Identificar digital");

            try
            {
                CarregarDataBase();
                CarregarMatcher();
                CarregarTemplates(false);

                // An empty cache is rejected before the matcher is called. Because
                // CarregarTemplates reloads whenever templateNum is 0, an empty database is read
                // again on every call.
                if (Propriedades.templateNum <= 0)
                    throw new Exception("Não há templates para identificação");

                int match = -1;
                // The probe size comes from digital.Length. The matcher receives the cached arrays
                // and the configured timeout and reports a position in the cached list in match; a
                // negative value is handled as no match.
                UFM_STATUS status = Propriedades.m_Matcher.IdentifyMT(digital, digital.Length, Propriedades.templates,
                       Propriedades.templateSizeArray, Propriedades.templateNum, Propriedades.timeOutIdentify, out match);

                if (status != UFM_STATUS.UFM_ERR_OK)
                    throw new Exception("Erro ao executar IdentifyMT - " + PegMotivoErro(status));

                // No match is not an error: it sets the message for UltimoErro and returns 0.
                if (match < 0)
                {
                    Propriedades.s_ultimoErro = "Digital não encontrada";
                    return 0;
                }

                RegistrarLog("Encontrou digital match = " + match.ToString());

                string userID;
                int userDataLength;
                byte[] userData = null;
                byte[] template1 = null;
                int template1Length;
                int template2Length;
                string emailAddress;

                // templates and serialArray are parallel arrays from GetTemplateListWithSerial, so
                // the match index selects the record's serial. For example, match 2 reads
                // serialArray[2] and fetches that record to get its user ID.
                UFD_STATUS ufd_status = Propriedades.m_Database.GetDataBySerial(Propriedades.serialArray[match], out userID, out userDataLength, userData,
                       out template1Length, template1, out template2Length, out emailAddress);

                if (ufd_status != UFD_STATUS.UFD_ERR_OK)
                    throw new Exception("Erro ao executar GetDataBySerial - " + PegMotivoErro(ufd_status));

                // The user ID must be numeric text for int.Parse; a non-numeric ID throws and the
                // call ends in -1.
                if (userID == "")
                    throw new Exception("Encontrou match mas não encontrou o userID");

                return int.Parse(userID);
            }
            catch (Exception ex)
            {
                RegistrarLog("Falha em IdentificarDigital - " + ex.Message);
                Propriedades.s_ultimoErro = ex.Message;
                return -1;
            }
            finally
            {
                sw.Stop();
                RegistrarLog("Identificar digital demorou " + sw.ElapsedMilliseconds.ToString() + " milisegundos ");
            }
        }

        #endregion

        #region auxiliares

        /// <summary>
        /// Only the value 1 enables logging; any other number disables it. The path is stored as
        /// given and opened on each log write.
        /// </summary>
        public void HabilitarLog(int habilitar, string localLog)
        {
            Propriedades.localLog = localLog;
            Propriedades.habilitarLog = habilitar == 1;
        }

        /// <summary>
        /// Does nothing while logging is disabled. Otherwise it writes one line per call, opening
        /// the file in append mode (which creates a missing file) and closing it at once, so no
        /// handle stays open between calls.
        /// </summary>
        private void RegistrarLog(string lines)
        {
            if (!Propriedades.habilitarLog)
                return;

            using (FileStream fs = new FileStream(Propriedades.localLog, System.IO.FileMode.Append,  FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine(lines);
                }
            }
        }

        /// <summary>
        /// Masks password values before connection strings go into the log or error text. The match
        /// ignores case and runs to the next semicolon: "Server=x;Pwd = abc;" becomes
        /// "Server=x;Pwd=***;", which keeps the key's spelling and drops the spaces around the
        /// equals sign.
        /// </summary>
        private string OcultarSenha(string conexao)
        {
            if (string.IsNullOrEmpty(conexao))
                return conexao;

            return Regex.Replace(conexao, @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");
        }

        /// <summary>
        /// Opens the database once and keeps it in Propriedades. Later calls return at once while
        /// it is set, so a new connection string takes effect only after fecharConexao.
        /// </summary>
        private void CarregarDataBase()
        {
            if (Propriedades.m_Database != null)
                return;

            UFDatabase database = new UFDatabase();

            // Only an exactly empty string selects the default. The default is written back so
            // later loads and log lines reuse it.
            if (Propriedades.conexaoDataBase == "")
            {
                // default data source
                Propriedades.conexaoDataBase = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=UFDatabase.mdb;";
            }

            RegistrarLog("carregar database conexao = " + OcultarSenha(Propriedades.conexaoDataBase));

            UFD_STATUS status = database.Open(Propriedades.conexaoDataBase, null, null);
            if (status != UFD_STATUS.UFD_ERR_OK) 
                throw new Exception("Erro ao conectar ao banco de dados - " + PegMotivoErro(status) 
                    + " conexão utilizada : " + OcultarSenha(Propriedades.conexaoDataBase));

            // Assigned only after Open succeeds, so a failed open leaves m_Database null and the
            // next call tries again.
            Propriedades.m_Database = database;
            return;
        }

        /// <summary>
        /// Loads the template list with serials into the cache. With recarregar false, a filled
        /// cache is kept; with true, or when templateNum is 0, it is read again.
        /// </summary>
        private void CarregarTemplates(bool recarregar)
        {
            if (Propriedades.templateNum > 0 && !recarregar)
                return;

            // The cache is cleared before the read, so if GetTemplateListWithSerial fails the
            // cache stays empty and the next call retries rather than using stale arrays.
            Propriedades.templates = null;
            Propriedades.templateSizeArray = null;
            Propriedades.templateNum = 0;
            Propriedades.serialArray = null;

            RegistrarLog("Carregando templates");

            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            byte[][] templates = null;
            int[] templateSizeArray = null;
            int templateNum = 0;
            int[] serialArray = null;
            // Needs m_Database to be open; each caller runs CarregarDataBase first.
            UFD_STATUS status = Propriedades.m_Database.GetTemplateListWithSerial(out templates, out templateSizeArray, out templateNum, out serialArray);
            if (status != UFD_STATUS.UFD_ERR_OK)
                throw new Exception("Erro ao executar GetTemplateListWithSerial - " + PegMotivoErro(status));

            Propriedades.templates = templates;
            Propriedades.templateSizeArray = templateSizeArray;
            Propriedades.templateNum = templateNum;
            Propriedades.serialArray = serialArray;

            sw.Stop();

            long demorou = sw.ElapsedMilliseconds;

            RegistrarLog("Templates carregados depois de " + demorou.ToString() + " milisegundos - carregados " + Propriedades.templateNum.ToString() + " templates");
        }

        /// <summary>
        /// Creates the matcher once; fecharConexao clears it, so the next load creates a new one.
        /// </summary>
        private void CarregarMatcher()
        {
            if (Propriedades.m_Matcher != null) return;
            Propriedades.m_Matcher = new UFMatcher();
        }

        /// <summary>
        /// Turns database status codes into Portuguese text for log and error messages; codes not
        /// listed give "erro desconhecido".
        /// </summary>
        private string PegMotivoErro(UFD_STATUS status)
        {
            switch (status)
            {
                case UFD_STATUS.UFD_ERR_OK:
                    return "comando OK";
                case UFD_STATUS.UFD_ERR_INVALID_PARAM:
                    return "parâmetros inválidos";
                case UFD_STATUS.UFD_ERR_EXPIRED_LICENSE:
                    return "licença expirada";
                case UFD_STATUS.UFD_ERR_INVALID_LICENSE:
                    return "licença inválida";
                case UFD_STATUS.UFD_ERR_UNSUPPORTED:
                    return "comando não suportado";
                case UFD_STATUS.UFD_ERR_NO_LICENSE:
                    return "licença não encontrada";
                case UFD_STATUS.UFD_ERR_DUPLICATED_FINGER:
                    return "dedo já cadastrado";
                default:
                    return "erro desconhecido";
            }
        }

        /// <summary>
        /// Same translation for matcher status codes, including the abort and timeout results of
        /// identification.
        /// </summary>
        private string PegMotivoErro(UFM_STATUS status)
        {
            switch (status)
            {
                case UFM_STATUS.UFM_ERR_OK:
                    return "comando OK";
                case UFM_STATUS.UFM_ERR_INVALID_PARAM:
                    return "parâmetros inválidos";
                case UFM_STATUS.UFM_ERR_EXPIRED_LICENSE:
                    return "licença expirada";
                case UFM_STATUS.UFM_ERR_INVALID_LICENSE:
                    return "licença inválida";
                case UFM_STATUS.UFM_ERR_UNSUPPORTED:
                    return "comando não suportado";
                case UFM_STATUS.UFM_ERR_USER_ABORT:
                    return "identificação abortada";
                case UFM_STATUS.UFM_ERR_TIME_OUT:
                    return "timeout de identificação excedido";
                case UFM_STATUS.UFM_ERR_NO_LICENSE:
                    return "licença não encontrada";
                case UFM_STATUS.UFM_ERR_TEMPLATE_TYPE_MISMATCH:
                    return "tipo de template inválido";
                default:
                    return "erro desconhecido";
            }
        }

        #endregion
    }
}
