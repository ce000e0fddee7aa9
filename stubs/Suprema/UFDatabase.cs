// Stand-in for Suprema's UniFinger SDK (not to be had here): keeps the enrolled templates in the file that the
// connection string's Data Source names, a DataTable written with WriteXml, so that the next process finds them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace Suprema
{
    public class UFDatabase
    {
        private string path;
        private DataTable table;

        /// <summary>
        /// This stub ignores user and password and keeps templates in an XML file named by the Data
        /// Source key. The SDK's Open passes the connection string and credentials on to its
        /// database connection.
        /// </summary>
        public UFD_STATUS Open(string connection, string user, string password)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connection;
            object dataSource;
            if (!builder.TryGetValue("Data Source", out dataSource) || string.IsNullOrEmpty((string)dataSource))
                return UFD_STATUS.UFD_ERR_INVALID_PARAM;

            path = (string)dataSource;
            table = new DataTable("UFDatabase");
            if (File.Exists(path))
            {
                table.ReadXml(path);
            }
            else
            {
                table.Columns.Add("Serial", typeof(int));
                table.Columns.Add("UserID", typeof(string));
                table.Columns.Add("FingerIndex", typeof(int));
                table.Columns.Add("Template1", typeof(byte[]));
                table.Columns.Add("Template2", typeof(byte[]));
                table.Columns.Add("Memo", typeof(string));
            }
            return UFD_STATUS.UFD_ERR_OK;
        }

        public UFD_STATUS Close()
        {
            table = null;
            return UFD_STATUS.UFD_ERR_OK;
        }

        public UFD_STATUS AddData(string userID, int fingerIndex, byte[] template1, int template1Size, byte[] template2, int template2Size, string memo)
        {
            if (string.IsNullOrEmpty(userID) || template1 == null || template1Size < 1)
                return UFD_STATUS.UFD_ERR_INVALID_PARAM;
            if (Find(userID, fingerIndex) != null)
                return UFD_STATUS.UFD_ERR_DUPLICATED_FINGER;

            int serial = 1;
            foreach (DataRow row in table.Rows)
                serial = Math.Max(serial, (int)row["Serial"] + 1);
            table.Rows.Add(serial, userID, fingerIndex, null, null, null);
            return UpdateDataByUserInfo(userID, fingerIndex, template1, template1Size, template2, template2Size, memo);
        }

        public UFD_STATUS UpdateDataByUserInfo(string userID, int fingerIndex, byte[] template1, int template1Size, byte[] template2, int template2Size, string memo)
        {
            DataRow row = Find(userID, fingerIndex);
            if (row == null || template1 == null || template1Size < 1)
                return UFD_STATUS.UFD_ERR_INVALID_PARAM;

            row["Template1"] = template1.Take(template1Size).ToArray();
            row["Template2"] = (template2 ?? new byte[0]).Take(template2Size).ToArray();
            row["Memo"] = memo ?? "";
            return Save();
        }

        public UFD_STATUS RemoveDataByUserID(string userID)
        {
            foreach (DataRow row in table.Select().Where(r => (string)r["UserID"] == userID))
                table.Rows.Remove(row);
            return Save();
        }

        public UFD_STATUS GetDataByUserInfo(string userID, int fingerIndex, byte[] template1, out int template1Size,
            byte[] template2, out int template2Size, out string memo)
        {
            return Read(Find(userID, fingerIndex), template1, out template1Size, template2, out template2Size, out memo);
        }

        public UFD_STATUS GetDataBySerial(int serial, out string userID, out int fingerIndex, byte[] template1, out int template1Size,
            byte[] template2, out int template2Size, out string memo)
        {
            DataRow row = table.Select().FirstOrDefault(r => (int)r["Serial"] == serial);
            userID = row == null ? "" : (string)row["UserID"];
            fingerIndex = row == null ? 0 : (int)row["FingerIndex"];
            return Read(row, template1, out template1Size, template2, out template2Size, out memo);
        }

        public UFD_STATUS GetTemplateListWithSerial(out byte[][] templates, out int[] templateSizes, out int templateNum, out int[] serials)
        {
            List<byte[]> list = new List<byte[]>();
            List<int> serialList = new List<int>();
            foreach (DataRow row in table.Rows)
            {
                foreach (byte[] template in new[] { (byte[])row["Template1"], (byte[])row["Template2"] }.Where(t => t.Length > 0))
                {
                    list.Add(template);
                    serialList.Add((int)row["Serial"]);
                }
            }
            templates = list.ToArray();
            templateSizes = list.Select(t => t.Length).ToArray();
            templateNum = templates.Length;
            serials = serialList.ToArray();
            return UFD_STATUS.UFD_ERR_OK;
        }

        private DataRow Find(string userID, int fingerIndex)
        {
            return table.Select().FirstOrDefault(r => (string)r["UserID"] == userID && (int)r["FingerIndex"] == fingerIndex);
        }

        private static UFD_STATUS Read(DataRow row, byte[] template1, out int template1Size, byte[] template2, out int template2Size, out string memo)
        {
            byte[] stored1 = row == null ? new byte[0] : (byte[])row["Template1"];
            byte[] stored2 = row == null ? new byte[0] : (byte[])row["Template2"];
            template1Size = stored1.Length;
            template2Size = stored2.Length;
            memo = row == null ? "" : (string)row["Memo"];
            if (template1 != null)
                Array.Copy(stored1, template1, Math.Min(stored1.Length, template1.Length));
            if (template2 != null)
                Array.Copy(stored2, template2, Math.Min(stored2.Length, template2.Length));
            return UFD_STATUS.UFD_ERR_OK;
        }

        private UFD_STATUS Save()
        {
            table.WriteXml(path, XmlWriteMode.WriteSchema);
            return UFD_STATUS.UFD_ERR_OK;
        }
    }
}
