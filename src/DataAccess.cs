/*
 * Runs the rvlf_sp_GetFaultyDevices stored procedure against a SQL Server database whose
 * connection string is stored encrypted in the Constring app setting. The string is decrypted once
 * during static initialization. The static Database and DbCommand are shared by every instance.
 */
using System;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using System.IO;
using System.Security.Cryptography;
using System.Data.SqlClient;
using log4net;

namespace TP_DCL_Application
{
    public class DataAccess : IDisposable
    {



        public static DbCommand executionCommand;
        ILog log;

        /// <summary>
        /// Decodes the Base64 text, then AES-decrypts it with a key and IV both taken from one
        /// Rfc2898DeriveBytes stream. The first 32 bytes become the key and the next 16 the IV, so
        /// reordering these calls changes both values. The plaintext bytes are read as UTF-16
        /// (Encoding.Unicode).
        /// </summary>
        public static string WebConfigDecrypt(string cipherText)
        {
            string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }

            return cipherText;
        }
        /// <summary>
        /// Static initializers run in textual order, so this must stay above rvltDatabase, which
        /// reads it. A missing setting or bad ciphertext makes type initialization fail.
        /// </summary>
        public static string sqlConnection = WebConfigDecrypt(ConfigurationSettings.AppSettings["Constring"].ToString());
         public static Database rvltDatabase = new SqlDatabase(sqlConnection);

        public DataSet GetFaultyDevice()
        {
            try
            {
                if (rvltDatabase == null)
                    rvltDatabase = new SqlDatabase(sqlConnection);
                executionCommand = rvltDatabase.GetStoredProcCommand("rvlf_sp_GetFaultyDevices");
                // A timeout of 0 makes the command wait indefinitely.
                executionCommand.CommandTimeout = 0;
                executionCommand.CommandType = CommandType.StoredProcedure;
                return rvltDatabase.ExecuteDataSet(executionCommand);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the shared static database to null; the next GetFaultyDevice, on any instance,
        /// creates it again.
        /// </summary>
        public void Dispose()
        {
            rvltDatabase = null;
            executionCommand = null;
        }
    }
}
