/*
 * Exposes SOAP operations that sit over SQL Server stored procedures and a few shared files, and
 * each operation first checks the SOAP header through HeaderControl. Most operations follow one
 * path: they build a connection from configuration, bind arguments to one stored procedure, run it
 * and turn the outcome into a string. That string is "OK", a procedure return value, one DATA
 * column, or JSON built either by Serialize or from a filled DataSet. Failures mostly come back
 * in-band as text starting with HATA or Hata, while the SIPARIS list methods throw a JsonException
 * instead. Two file operations look up a folder for a KASAKODU in the database and then read or
 * write a message file in that folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Newtonsoft.Json;
using System.IO;


namespace RenroRa
{
    /// <summary>
    /// Only public methods marked [WebMethod] become SOAP operations, so Serialize stays callable
    /// only from inside the class. ASMX creates an instance per request, which makes Header the
    /// only per-call state.
    /// </summary>
    public class RenroRa : System.Web.Services.WebService
    {
        /// <summary>
        /// The SOAP runtime fills this field from the incoming header because each web method names
        /// it in [SoapHeader("Header")]. HeaderControl treats a null value as a failed check.
        /// </summary>
        public AuthHeader Header;

        /// <summary>
        /// Returns true only when Header is present and both UserName and Password equal the fixed
        /// strings exactly. The == comparison is ordinal and case-sensitive, so a value that
        /// differs only in letter case fails. Every web method calls this before it touches the
        /// database. A false result makes the method return an error string at once, except in the
        /// zip method, which throws.
        /// </summary>
        public bool HeaderControl()
        {
            if (Header != null && Header.UserName == "SERVICE_USER_PLACEHOLDER" && Header.Password == "SERVICE_PASSWORD_PLACEHOLDER")
                return true;
            else
                return false;


        }

        #region CARI_PUAN ISLEMLERI

        /// <summary>
        /// Writes one row through the insert procedure and reports "OK" once ExecuteNonQuery
        /// returns without error; the affected-row count is ignored. On any exception the result is
        /// "HATA : " plus ex.ToString(), which carries the exception type and stack trace. The read
        /// methods return only ex.Message.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_PUAN_INSERT(
              int KasaNo,
              string CariKodu,
              DateTime Tarih,
              string BelgeKodu,
              float Tutar,
              float Puan,
              string Aciklama)
        {
            string sResult = "";
            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            // The connection and command are created before the try. If ConnDB is missing from
            // configuration, the null lookup throws here and reaches the client as a SOAP fault
            // rather than a HATA string.
            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_CARI_PUAN_HAREKET_GALRAVIA_INSERT", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                // Each value is bound with an explicit type. The float arguments widen to double
                // for SqlDbType.Float, and the VarChar sizes (20, 4000) set the most SqlClient
                // sends for each string.
                cmd.Parameters.Add("@KASANO", SqlDbType.Int).Value = KasaNo;
                cmd.Parameters.Add("@CARIKODU", SqlDbType.VarChar, 20).Value = CariKodu;
                cmd.Parameters.Add("@TARIH", SqlDbType.DateTime).Value = Tarih;
                cmd.Parameters.Add("@BELGEKODU", SqlDbType.VarChar, 20).Value = BelgeKodu;
                cmd.Parameters.Add("@TUTAR", SqlDbType.Float).Value = Tutar;
                cmd.Parameters.Add("@PUAN", SqlDbType.Float).Value = Puan;
                cmd.Parameters.Add("@ACIKLAMA", SqlDbType.VarChar, 4000).Value = Aciklama;

                // The connection opens only after every parameter is bound, so it is held open
                // just for the single execute.
                cnn.Open();
                cmd.ExecuteNonQuery();

                sResult = "OK";

                cmd.Dispose();
                cnn.Close();
                cnn.Dispose();
            }
            catch (Exception ex)
            {
                // Close on a connection that never opened does nothing, so this line works whether
                // the failure came from Open or from the execute.
                cnn.Close();
                sResult = "HATA : " + ex.ToString();
            }



            return sResult;

        }

        /// <summary>
        /// Returns, as text, the integer from the procedure's RETURN statement, read through a
        /// ReturnValue parameter. For example, RETURN 150 yields "150", and a procedure with no
        /// RETURN yields "0", SQL Server's default return value. Errors give "HATA : " plus the
        /// exception message only.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_PUAN(string CARIKODU)
        {
            string sResult = "";
            DataSet ds = new DataSet("PUAN");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_CARI_PUAN_GALRAVIA", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@CARIKODU", SqlDbType.VarChar, 20));
                cmd.Parameters["@CARIKODU"].Value = CARIKODU;
                // SqlClient fills a ReturnValue parameter only when execution finishes, which is
                // why dp.Value is read after ExecuteNonQuery.
                SqlParameter dp = cmd.Parameters.Add("@ReturnVal", SqlDbType.Int);
                dp.Direction = ParameterDirection.ReturnValue;
                cnn.Open();
                cmd.ExecuteNonQuery();

                sResult = dp.Value.ToString();

                cmd.Dispose();
                cnn.Close();
            }
            catch (Exception ex)
            {
                sResult = "HATA : " + ex.Message;
                cnn.Close();

            }



            return sResult;

        }


        /// <summary>
        /// Returns every row of the procedure's first result set as an indented JSON array of
        /// column-name/value objects built by Serialize. An empty result set yields "[]".
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_KREDI_LIMITI(string CARIKODU)
        {
            string sResult = "";
            DataSet ds = new DataSet("CARIKREDI");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_CARI_KREDI_LIMITI_GALRAVIA", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@CARIKODU", SqlDbType.VarChar, 20));
                cmd.Parameters["@CARIKODU"].Value = CARIKODU;

                cnn.Open();

                // Serialize reads the reader to its end and buffers every row in a list.
                // JsonConvert therefore works on plain dictionaries and does not depend on the
                // reader, which is closed afterwards.
                SqlDataReader sr = cmd.ExecuteReader();
                var results = Serialize(sr);
                sResult = JsonConvert.SerializeObject(results, Formatting.Indented);

                sr.Close();
                sr.Dispose();
                cmd.Dispose();
                cnn.Close();

            }
            catch (Exception ex)
            {
                sResult = "HATA : " + ex.Message;
                cnn.Close();
            }

            return sResult;

        }

        /// <summary>
        /// Follows the same pattern as CARI_PUAN: the answer is the procedure's return value as
        /// text. Because the ReturnValue parameter is SqlDbType.Int, only whole numbers can come
        /// back this way.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_AYLIK_RISK_LIMITI(string CARIKODU)
        {
            string sResult = "";
            DataSet ds = new DataSet("LIMIT");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_CARI_AYLIK_RISK_LIMITI_GALRAVIA", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@CARIKODU", SqlDbType.VarChar, 20));
                cmd.Parameters["@CARIKODU"].Value = CARIKODU;
                SqlParameter dp = cmd.Parameters.Add("@ReturnVal", SqlDbType.Int);
                dp.Direction = ParameterDirection.ReturnValue;

                cnn.Open();
                cmd.ExecuteNonQuery();

                sResult = dp.Value.ToString();

                cmd.Dispose();
                cnn.Close();

            }
            catch (Exception ex)
            {
                sResult = "HATA : " + ex.Message;
                cnn.Close();

            }

            return sResult;

        }
        #endregion

        #region CARI ISLEMLERI
        /// <summary>
        /// Looks a record up by TELEFON and returns the DATA column of the first row as it stands,
        /// ignoring any further rows. No matching row gives an empty string. That is the same
        /// result as a row whose DATA is NULL, because DBNull.Value.ToString() is empty.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_LIST(string TELEFON)
        {
            string sResult = "";
            DataSet ds = new DataSet("CARI");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_CARI_MAIN_GALRAVIA_LIST", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                // Only @TELEFON is sent. CARI_LIST_BYCODE calls the same procedure with only
                // @CARIKODU, so each method supplies just one of the two keys.
                cmd.Parameters.Add(new SqlParameter("@TELEFON", SqlDbType.VarChar, 20));
                cmd.Parameters["@TELEFON"].Value = TELEFON;

                cnn.Open();

                SqlDataReader sr = cmd.ExecuteReader();
                if (sr.Read())
                    sResult = sr["DATA"].ToString();


                sr.Close();
                sr.Dispose();
                cmd.Dispose();
                cnn.Close();

            }
            catch (Exception ex)
            {
                sResult = "HATA : " + ex.Message;
                cnn.Close();
            }

            return sResult;

        }




        /// <summary>
        /// Works like CARI_LIST but is keyed by CARIKODU. The same rules apply: only the first
        /// row's DATA is returned, and no match gives an empty string.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_LIST_BYCODE(string CARIKODU)
        {
            string sResult = "";
            DataSet ds = new DataSet("CARI");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_CARI_MAIN_GALRAVIA_LIST", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@CARIKODU", SqlDbType.VarChar, 20));
                cmd.Parameters["@CARIKODU"].Value = CARIKODU;

                cnn.Open();


                SqlDataReader sr = cmd.ExecuteReader();
                if (sr.Read())
                    sResult = sr["DATA"].ToString();


                sr.Close();
                sr.Dispose();
                cmd.Dispose();
                cnn.Close();

            }
            catch (Exception ex)
            {
                sResult = "HATA : " + ex.Message;
                cnn.Close();
            }

            return sResult;

        }

        #endregion


        #region JSON

        /// <summary>
        /// Reads the column names once, then reads the current result set to its end and turns each
        /// row into a dictionary keyed by column name. Only the first result set is read, so any
        /// later result sets from the procedure are ignored. For example, two rows with columns A
        /// and B become [{"A":1,"B":2},{"A":3,"B":4}] after serialization. Zero rows give an empty
        /// list.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> Serialize(SqlDataReader reader)
        {
            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
            List<string> cols = new List<string>();
            // FieldCount and GetName work before the first Read, so the names are captured a
            // single time instead of once per row.
            for (int i = 0; i < reader.FieldCount; i++)
                cols.Add(reader.GetName(i));

            while (reader.Read())
                results.Add(SerializeRow(cols, reader));

            return results;
        }

        /// <summary>
        /// Builds one row's dictionary in column order, looking each value up by name.
        /// Dictionary.Add throws ArgumentException when a result set has two columns with the same
        /// name, and the calling method then returns a HATA string. NULL cells are stored as
        /// DBNull.Value.
        /// </summary>
        private Dictionary<string, object> SerializeRow(IEnumerable<string> cols, SqlDataReader reader)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (string col in cols)
                result.Add(col, reader[col]);
            return result;
        }

        #endregion


        #region CARI HAREKET ISLEMLERI

        /// <summary>
        /// CARIID arrives as a string but is bound to an Int parameter, so SqlClient converts it
        /// when the command executes. A non-numeric value fails at that point and comes back as a
        /// HATA message. The rows are serialized through Serialize, like the other reports.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_HAREKET_RAPORU(string CARIID)
        {
            string sResult = "";
            DataSet ds = new DataSet("CARIHAREKET");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            // CARI_HAREKET_RAPORU_BYCODE uses this same report procedure. This method sends only
            // @CARIID, and the other sends only @CARIKODU.
            SqlCommand cmd = new SqlCommand("SP_CARI_HAREKET_GALRAVIA_REPORT", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@CARIID", SqlDbType.Int));
                cmd.Parameters["@CARIID"].Value = CARIID;

                cnn.Open();
                SqlDataReader sr = cmd.ExecuteReader();
                var results = Serialize(sr);
                sResult = JsonConvert.SerializeObject(results, Formatting.Indented);

                sr.Close();
                sr.Dispose();
                cmd.Dispose();
                cnn.Close();

            }
            catch (Exception ex)
            {
                sResult = "HATA : " + ex.Message;
                cnn.Close();
            }

            return sResult;

        }

        /// <summary>
        /// A report keyed by CARIKODU that returns all rows of the first result set as a JSON
        /// array. An error returns "HATA : " plus the exception message.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_SOSYAL_KART_RAPORU(string CARIKODU)
        {
            string sResult = "";
            DataSet ds = new DataSet("CARIHAREKET");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_CARI_SOSYAL_KART_REPORT", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@CARIKODU", SqlDbType.VarChar, 20));
                cmd.Parameters["@CARIKODU"].Value = CARIKODU;

                cnn.Open();
                SqlDataReader sr = cmd.ExecuteReader();
                var results = Serialize(sr);
                sResult = JsonConvert.SerializeObject(results, Formatting.Indented);

                sr.Close();
                sr.Dispose();
                cmd.Dispose();
                cnn.Close();

            }
            catch (Exception ex)
            {
                sResult = "HATA : " + ex.Message;
                cnn.Close();
            }

            return sResult;

        }

        /// <summary>
        /// Runs the same report as CARI_HAREKET_RAPORU but is keyed by CARIKODU. It returns "[]"
        /// when no rows match.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_HAREKET_RAPORU_BYCODE(string CARIKODU)
        {
            string sResult = "";
            DataSet ds = new DataSet("CARIHAREKET");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_CARI_HAREKET_GALRAVIA_REPORT", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@CARIKODU", SqlDbType.VarChar, 20));
                cmd.Parameters["@CARIKODU"].Value = CARIKODU;

                cnn.Open();
                SqlDataReader sr = cmd.ExecuteReader();
                var results = Serialize(sr);
                sResult = JsonConvert.SerializeObject(results, Formatting.Indented);

                sr.Close();
                sr.Dispose();
                cmd.Dispose();
                cnn.Close();

            }
            catch (Exception ex)
            {
                sResult = "HATA : " + ex.Message;
                cnn.Close();
            }

            return sResult;

        }

        /// <summary>
        /// Both identifiers are strings bound to Int parameters, so each must parse as an integer
        /// when the command executes, and a failure on either yields a HATA message. The pair
        /// selects the detail rows, which are returned as a JSON array.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_HAREKET_DETAY(
            string BELGEID,
            string HAREKETTIPID)
        {
            string sResult = "";
            DataSet ds = new DataSet("CARIDETAY");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_CARI_HAREKET_DETAY_GALRAVIA_REPORT", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@BELGEID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@HAREKETTIPID", SqlDbType.Int));

                cmd.Parameters["@BELGEID"].Value = BELGEID;
                cmd.Parameters["@HAREKETTIPID"].Value = HAREKETTIPID;

                cnn.Open();
                SqlDataReader sr = cmd.ExecuteReader();
                var results = Serialize(sr);
                sResult = JsonConvert.SerializeObject(results, Formatting.Indented);

                sr.Close();
                sr.Dispose();
                cmd.Dispose();
                cnn.Close();

            }
            catch (Exception ex)
            {
                sResult = "HATA : " + ex.Message;
                cnn.Close();
            }

            return sResult;

        }

        #endregion


        #region EFATURA INSERT
        /// <summary>
        /// Stores one EFATURA row built from string arguments. The date is assembled from Yil, Ay
        /// and Gun before the credential check and outside the try. A non-numeric part, or an
        /// impossible date such as Gun=31 with Ay=2, therefore throws as a SOAP fault instead of
        /// returning a string.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string EFATURA_SEND_INSERT(
                string BELGEKODU,
                string Gun,
                string Ay,
                string Yil,
                string TUTAR,
                string VKN,
                string CARIADI,
                string KASANO,
                string EFATURAID,
                string EFATURAUUID,
                string TARGETPK,
                string CARIEMAIL,
                string EARSIV)
        {
            DateTime BELGETARIHI = new DateTime(Convert.ToInt32(Yil), Convert.ToInt32(Ay), Convert.ToInt32(Gun));
            string sResult = "";

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            // The USERCODE app setting is appended as Application Name, so the server session
            // carries that name and APP_NAME() returns it. If the setting is missing, .ToString()
            // on null throws here, before the try.
            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString + ";Application Name=" + ConfigurationManager.AppSettings["USERCODE"].ToString());
            SqlCommand cmd = new SqlCommand("SP_EFATURA_SEND_GALRAVIA_MANAGER_INSERT", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@BELGEKODU", SqlDbType.VarChar, 20).Value = BELGEKODU;
                // SmallDateTime only covers 1900-01-01 through 2079-06-06, so a BELGETARIHI
                // outside that range fails when the command executes.
                cmd.Parameters.Add("@BELGETARIHI", SqlDbType.SmallDateTime).Value = BELGETARIHI;
                // TUTAR is a string bound to Float, so it must convert to a number when the
                // command runs; otherwise the call returns the Hata message.
                cmd.Parameters.Add("@TUTAR", SqlDbType.Float).Value = TUTAR;
                cmd.Parameters.Add("@VKN", SqlDbType.VarChar, 15).Value = VKN;
                cmd.Parameters.Add("@CARIADI", SqlDbType.VarChar, 50).Value = CARIADI;
                cmd.Parameters.Add("@KASANO", SqlDbType.VarChar, 10).Value = KASANO;
                cmd.Parameters.Add("@EFATURAID", SqlDbType.VarChar, 255).Value = EFATURAID;
                cmd.Parameters.Add("@EFATURAUUID", SqlDbType.VarChar, 255).Value = EFATURAUUID;
                cmd.Parameters.Add("@TARGETPK", SqlDbType.VarChar, 255).Value = TARGETPK;
                cmd.Parameters.Add("@CARIEMAIL", SqlDbType.VarChar, 255).Value = CARIEMAIL;
                // Only an EARSIV that parses to exactly 1 sets the bit. "0", "2" and "-1" all send
                // false, and so does null because Convert.ToInt32(null) is 0. Non-numeric text
                // throws FormatException inside the try.
                cmd.Parameters.Add("@EARSIV", SqlDbType.Bit).Value = (Convert.ToInt32(EARSIV) == 1);

                cnn.Open();
                cmd.ExecuteNonQuery();

                sResult = "OK";
                cmd.Dispose();
                cnn.Close();
            }
            catch (Exception ex)
            {
                // This catch returns the prefix "Hata : " in mixed case, unlike the upper-case
                // HATA most methods use, so callers that match on the prefix must accept both
                // spellings.
                cnn.Close();

                return "Hata : " + ex.Message.ToString();
            }
            return sResult;
        }

        #endregion



        #region Fis


        /// <summary>
        /// Builds a Fis object and its Row lines in two steps on one connection. The first step
        /// finds the header for a KASAKODU and date, and the second loads the lines by that
        /// header's ID. Only the first header row is used, even if several match. The result is the
        /// Fis serialized as indented JSON, and no header row gives a fixed HATA text.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string GETFIS(string KASAKODU, DateTime BELGETARIHI)
        {
            string Result = "";
            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            // Uses the ConnPosDB connection string, whereas every other method here uses ConnDB.
            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnPosDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = cnn;
            try
            {
                cnn.Open();
                cmd.CommandText = "SP_FIS_MAIN_KASA_LIST";
                cmd.Parameters.Add(new SqlParameter("@KASAKODU", SqlDbType.VarChar, 20)).Value = KASAKODU;
                cmd.Parameters.Add(new SqlParameter("@BELGETARIHI", SqlDbType.DateTime)).Value = BELGETARIHI;

                // The header is loaded into a DataTable and the reader closed before the second
                // ExecuteReader. A connection without MARS allows only one open reader at a time.
                SqlDataReader d0 = cmd.ExecuteReader();
                DataTable dt0 = new DataTable("FIS");
                dt0.Load(d0);
                d0.Close();

                // This early return skips the rest of the try, so it closes and disposes the
                // connection and table itself.
                if (dt0.Rows.Count <= 0)
                {
                    cnn.Close();
                    cnn.Dispose();
                    dt0.Dispose();
                    return "HATA : Fiş Bulunamadı.!";
                }

                // Clearing the parameters lets the same command run the detail procedure.
                // Otherwise @KASAKODU and @BELGETARIHI would be sent along with @FISID.
                cmd.Parameters.Clear();
                cmd.CommandText = "SP_FIS_DETAY_KASA_LIST";
                // ID goes through Convert.ToInt64 to match BigInt. A NULL ID throws
                // InvalidCastException, which the catch below turns into a HATA message.
                cmd.Parameters.Add(new SqlParameter("@FISID", SqlDbType.BigInt)).Value = Convert.ToInt64(dt0.Rows[0]["ID"]);

                d0 = cmd.ExecuteReader();
                DataTable dt1 = new DataTable("ROW");
                dt1.Load(d0);
                d0.Close();
                cmd.Dispose();
                cnn.Close();

                Fis f = new Fis();
                DataRow dr = dt0.Rows[0];

                f.CARIKODU = dr["CARIKODU"].ToString();
                f.TUTAR = Convert.ToDouble(dr["TUTAR"]);
                f.INDTUTAR = Convert.ToDouble(dr["INDTUTAR"]);
                f.ARTTUTAR = Convert.ToDouble(dr["ARTTUTAR"]);
                dt0.Dispose();

                // Lines are added in the order the detail procedure returns them; nothing here
                // sorts them by SATIRNO.
                foreach (DataRow item in dt1.Rows)
                {
                    f.ROWS.Add(new Row()
                    {
                        PLUNO = Convert.ToInt32(item["PLUNO"]),
                        BARKOD = item["BARKOD"].ToString(),
                        SATIRNO = Convert.ToInt32(item["SATIRNO"]),
                        MIKTAR = Convert.ToDouble(item["MIKTAR"]),
                        TUTAR = Convert.ToDouble(item["TUTAR"]),
                        INDTUTAR = Convert.ToDouble(item["INDTUTAR"]),
                        ARTTUTAR = Convert.ToDouble(item["ARTTUTAR"])
                    });
                }
                dt1.Dispose();
                Result = JsonConvert.SerializeObject(f, Formatting.Indented);
            }
            catch (Exception ex)
            {
                cnn.Close();
                return "HATA : " + ex.Message.ToString();

            }

            return Result;
        }
        #endregion

        #region CARIISLEMLERI


        /// <summary>
        /// Saves a CARI record through the insert procedure and returns the procedure's integer
        /// return value as text, which the optional follow-up step treats as the record's ID. An
        /// empty string or a placeholder date means the matching parameter is left out of the call
        /// altogether.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string CARI_INSERT_UPDATE(
            string ID,
            string TELEFON,
            string CARIADI,
            string VERGIDAIRESI,
            string VERGINO,
            string EMAIL,
            string SUBEADI,
            string ADRES,
            string IL,
            string ILCE,
            string ACIKLAMA,
            string TCKIMLIKNO,
            DateTime DOGUMTARIHI,
            string MEDENIHALI,
            DateTime EVLILIKYILDONUMU,
            string CINSIYET,
            string IDENTIFIER,
            string ALIAS,
            string TITLE,
            string TYPE,
            bool AKTIF,
            DateTime CREATEDATE,
            bool SMSGONDERILMESIN
            )
        {
            string sResult = "";
            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";
                        
            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString + ";Application Name=" + ConfigurationManager.AppSettings["USERCODE"].ToString());
            SqlCommand cmd = new SqlCommand("SP_CARI_MAIN_GALRAVIA_INSERT", cnn);
            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                // An empty ID leaves @ID out of the call. A non-empty ID must parse as an integer
                // when the command executes, or the method returns the Hata message.
                if(ID !="")
                    cmd.Parameters.Add("@ID", SqlDbType.Int).Value= ID;
                cmd.Parameters.Add("@TELEFON", SqlDbType.VarChar, 10).Value = TELEFON;
                cmd.Parameters.Add("@CARIADI", SqlDbType.VarChar, 255).Value = CARIADI;
                cmd.Parameters.Add("@VERGIDAIRESI", SqlDbType.VarChar, 20).Value = VERGIDAIRESI;
                cmd.Parameters.Add("@VERGINO", SqlDbType.VarChar, 15).Value = VERGINO;
                cmd.Parameters.Add("@EMAIL", SqlDbType.VarChar, 200).Value = EMAIL;
                cmd.Parameters.Add("@SUBEADI", SqlDbType.VarChar, 20).Value = SUBEADI;
                cmd.Parameters.Add("@ADRES", SqlDbType.VarChar, 150).Value = ADRES;
                cmd.Parameters.Add("@IL", SqlDbType.VarChar, 20).Value = IL;
                cmd.Parameters.Add("@ILCE", SqlDbType.VarChar, 20).Value = ILCE;
                cmd.Parameters.Add("@ACIKLAMA", SqlDbType.VarChar, 100).Value = ACIKLAMA;  
                cmd.Parameters.Add("@TCKIMLIKNO", SqlDbType.VarChar, 11).Value = TCKIMLIKNO;
                cmd.Parameters.Add("@SMSGONDERILMESIN", SqlDbType.Bit).Value = SMSGONDERILMESIN;

                // Year 1 (the year of DateTime.MinValue) and year 1899 both count as "no date",
                // and the parameter is then omitted. Any other year before 1900 still reaches
                // SmallDateTime and fails its range check. For example, 0001-01-01 is skipped and
                // 1985-04-12 is sent.
                if (DOGUMTARIHI.Year != 1 && DOGUMTARIHI.Year != 1899)
                    cmd.Parameters.Add("@DOGUMTARIHI", SqlDbType.SmallDateTime).Value = DOGUMTARIHI;

                cmd.Parameters.Add("@MEDENIHALI", SqlDbType.VarChar, 1).Value = MEDENIHALI;

                   if (EVLILIKYILDONUMU.Year != 1 && EVLILIKYILDONUMU.Year != 1899)
                    cmd.Parameters.Add("@EVLILIKYILDONUMU", SqlDbType.SmallDateTime).Value = EVLILIKYILDONUMU;

                cmd.Parameters.Add("@CINSIYET", SqlDbType.VarChar, 1).Value = CINSIYET;

                // IDENTIFIER, ALIAS, TITLE, TYPE, AKTIF and the create date are sent only when
                // IDENTIFIER is non-empty; otherwise none of them are passed.
                if (IDENTIFIER != "")
                {
                    cmd.Parameters.Add("@IDENTIFIER", SqlDbType.VarChar, 20).Value = IDENTIFIER;
                    cmd.Parameters.Add("@ALIAS", SqlDbType.VarChar, 255).Value = ALIAS;
                    cmd.Parameters.Add("@TITLE", SqlDbType.VarChar, 255).Value = TITLE;
                    cmd.Parameters.Add("@TYPE", SqlDbType.VarChar, 255).Value = TYPE;
                    cmd.Parameters.Add("@AKTIF", SqlDbType.Bit).Value = AKTIF;
                    // The nested ifs pick the create date. A normal date is sent unchanged, while
                    // year 1 and year 1899 are both replaced by the server's current local time.
                    if (CREATEDATE.Year != 1)
                        if (CREATEDATE.Year != 1899)
                            cmd.Parameters.Add("@EFATURACREATEDATE", SqlDbType.SmallDateTime).Value = CREATEDATE;
                        else
                            cmd.Parameters.Add("@EFATURACREATEDATE", SqlDbType.SmallDateTime).Value = DateTime.Now;
                    else
                        cmd.Parameters.Add("@EFATURACREATEDATE", SqlDbType.SmallDateTime).Value = DateTime.Now;


                }


                // Read after ExecuteNonQuery; its text becomes both the method's result and the
                // @ID used by the follow-up step.
                SqlParameter dp = cmd.Parameters.Add("@ReturnVal", SqlDbType.Int);
                dp.Direction = ParameterDirection.ReturnValue;
                cnn.Open();
                cmd.ExecuteNonQuery();
                sResult = dp.Value.ToString();

                // The follow-up runs only when the CARILERMIKROYAYAZILSIN setting exists and
                // equals "1". Any other value, or no setting at all, skips it.
                if (ConfigurationManager.AppSettings["CARILERMIKROYAYAZILSIN"] != null && ConfigurationManager.AppSettings["CARILERMIKROYAYAZILSIN"].ToString() == "1")
                {

                    //Ayarlarda Carileri Mikro Eftiş Cari Tablosuna Yaz dediğimiz için Cari Kart oluştur ve Mikro Cari Yaz
                       
                    cmd.Parameters.Clear();
                    // The same open connection and command are reused. Clearing the parameters
                    // also drops @ReturnVal, then the new record is read back by the returned ID.
                    // sResult is a string and is converted to Int when the command executes.
                    cmd.CommandText = "SP_CARI_MAIN_LIST";
                    cmd.Parameters.Add("@ID", SqlDbType.Int).Value = sResult;
                    // HasRows is checked before loading, and the reader is closed on both
                    // branches. ExecuteNonQuery below cannot run while a reader is still open on
                    // this connection.
                    SqlDataReader sdr = cmd.ExecuteReader();

                    if (sdr.HasRows)
                    {
                        DataTable dt = new DataTable();
                        dt.Load(sdr);
                        sdr.Close();

                        cmd.Parameters.Clear();
                        cmd.CommandText = "SP_CARI_MAIN_MIKRO_INSERT_UPDATE";
                        // Only the first row's CARIKODU is passed to the second procedure.
                        cmd.Parameters.Add("@CARIKODU", SqlDbType.VarChar, 20).Value = dt.Rows[0]["CARIKODU"].ToString();
                        cmd.ExecuteNonQuery();

                    }
                    else
                        sdr.Close();

                }

                cmd.Dispose();
                cnn.Close();

               
            }
            catch (Exception ex)
            {
                // Errors from the follow-up step also land here. The caller then gets the Hata
                // message even though the first procedure has already run.
                cnn.Close();
                return "Hata : " + ex.Message.ToString();
            }

            return sResult;





        }






        #endregion

        #region Mesaj Gönderme
        /// <summary>
        /// Returns the bytes of a zip file when the message file for KASAKODU starts with a fixed
        /// marker, and an empty array otherwise. The empty array covers an invalid or unknown code,
        /// a database error, a missing message file, a missing zip, or a first line that does not
        /// match. The method looks up the folder in the database and reads the first line from a
        /// temporary copy of the message file before it loads the zip. A failed credential check
        /// throws, which the client sees as a SOAP fault.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public byte[] GALRAVIA_UPDATE(string KASAKODU)
        {

            if (!HeaderControl())
                throw new Exception("Hatalı Kullanıcı Adı");

            byte[] bytes = new byte[0];
            // KASAKODU is left-padded with zeros to three characters wherever it is used, so "7"
            // becomes "007" and "1234" stays the same. The padded form is checked here because it
            // becomes part of file and folder names below.
            if (!IsPlainFileName(KASAKODU.PadLeft(3, '0')))
                return bytes;

            string PATHMESAJ = "";
            SqlConnection cnp = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            // A parameterized text query compares dbo.ZL(KASAKODU,3) against the padded code.
            // NOLOCK reads without taking shared locks, so the row may reflect changes that are
            // not yet committed.
            SqlCommand comp = new SqlCommand("SELECT PATHMESAJ FROM TBL_KASA_MAIN WITH (NOLOCK) WHERE dbo.ZL(KASAKODU,3) = @KASAKODU", cnp);
            comp.Parameters.Add("@KASAKODU", SqlDbType.VarChar).Value = KASAKODU.PadLeft(3, '0');
            try
            {
                comp.CommandType = CommandType.Text;
                cnp.Open();
                SqlDataReader sdrp = comp.ExecuteReader();

                DataTable dtp = new DataTable("DATA");
                dtp.Load(sdrp);
                sdrp.Close();
                sdrp.Dispose();

                if (dtp.Rows.Count <= 0)
                {
                    dtp.Dispose();
                    comp.Dispose();
                    cnp.Close();
                    cnp.Dispose();
                    return bytes;
                }

                PATHMESAJ = dtp.Rows[0]["PATHMESAJ"].ToString();
                // Every occurrence of the SOURCEPATH setting in the stored path is replaced with
                // TARGETPATH, and a trailing backslash is added so file names can be appended
                // directly. For example, with SOURCEPATH C:\A and TARGETPATH D:\B, the stored
                // C:\A\01 becomes D:\B\01\.
                PATHMESAJ = PATHMESAJ.Replace(ConfigurationManager.AppSettings["SOURCEPATH"].ToString(), ConfigurationManager.AppSettings["TARGETPATH"].ToString());

                if (!PATHMESAJ.EndsWith("\\"))
                    PATHMESAJ += "\\";

                dtp.Dispose();
                comp.Dispose();
                cnp.Close();
                cnp.Dispose();
            }
            catch (Exception ex)
            {
                // Any database failure returns the empty array, the same result as an unknown
                // KASAKODU, so callers cannot tell the two apart.
                comp.Dispose();
                cnp.Close();
                return bytes;
            }

            // "TEMP" is appended directly to the PATHMESAJ setting, so the setting needs its own
            // trailing separator. For example, D:\Msg\ gives D:\Msg\TEMP and then the subfolder
            // D:\Msg\TEMP\007. CreateDirectory also creates any missing parent folders.
            string TEMPPATH = ConfigurationManager.AppSettings["PATHMESAJ"].ToString() + "TEMP";
            if (!Directory.Exists(TEMPPATH))
                Directory.CreateDirectory(TEMPPATH);

            TEMPPATH = TEMPPATH + "\\" + KASAKODU.PadLeft(3, '0');
            if (!Directory.Exists(TEMPPATH))
                Directory.CreateDirectory(TEMPPATH);


            // The message file is MESAJ.<padded code> in the resolved folder, for example
            // MESAJ.007. It is copied into the temp subfolder, overwriting any earlier copy, and
            // read there, so the original is touched only by File.Copy.
            string path = PATHMESAJ + "MESAJ." + KASAKODU.PadLeft(3, '0');
            string target = TEMPPATH + "\\MESAJ." + KASAKODU.PadLeft(3, '0');
            if (File.Exists(path))
            {
                File.Copy(path, target, true);
                path = target;
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                // Only the first line matters. ReadLine returns null for an empty file, and the
                // null check below handles that case.
                string MESAJNO = sr.ReadLine();
                sr.Close();
                fs.Close();

                // The temp copy is deleted straight after its first line is read.
                File.Delete(target);

                // The Length > 3 test ensures Substring(0, 4) has four characters to take. A line
                // of three characters or fewer is ignored, and the empty array is returned.
                if (MESAJNO != null && MESAJNO.Length > 3)
                    if (MESAJNO.Substring(0, 4) == "6666")
                    {
                        // The zip is taken from the PATHMESAJ setting folder, not the resolved
                        // folder. It is copied to the temp subfolder and read whole into an array
                        // sized by the file length.
                        path   = ConfigurationManager.AppSettings["PATHMESAJ"].ToString() + "GALRAVIA.zip";
                        target = TEMPPATH + "\\GALRAVIA.zip";
                        if (File.Exists(path))
                        {
                            File.Copy(path, target, true);
                            path = target;
                            fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                            bytes = new byte[fs.Length];
                            fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
                            fs.Close();

                        }
                        else
                        {
                            // When the zip is missing, a line naming the missing path is written
                            // into the message file in the resolved folder, and the method still
                            // returns the empty array.
                            path = PATHMESAJ + "MESAJ." + KASAKODU.PadLeft(3, '0');
                            fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                            StreamWriter msw = new StreamWriter(fs);
                            msw.WriteLine("4000000000000 " + path + " Bulunamadı");
                            msw.Flush();
                            msw.Close();
                            fs.Close();
                        }
                    }

            }
            return bytes;



        }

        /// <summary>
        /// Writes MESAJNO as one line into the message file for KASAKODU. The file is resolved
        /// exactly as in the zip method above, with the same query, path rewrite and trailing
        /// backslash. Success, an invalid code and an unknown code all return an empty string. A
        /// database error returns HATA text, and a failed credential check returns a message
        /// without the HATA prefix. File errors while writing occur outside any try and reach the
        /// client as a SOAP fault.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string SETMESAJ(string KASAKODU, string MESAJNO)
        {
            if (!HeaderControl())
                return "Hatalı Kullanıcı Adı";

            if (!IsPlainFileName(KASAKODU.PadLeft(3, '0')))
                return "";

            string PATHMESAJ = "";
            SqlConnection cnp = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand comp = new SqlCommand("SELECT PATHMESAJ FROM TBL_KASA_MAIN WITH (NOLOCK) WHERE dbo.ZL(KASAKODU,3) = @KASAKODU", cnp);
            comp.Parameters.Add("@KASAKODU", SqlDbType.VarChar).Value = KASAKODU.PadLeft(3, '0');
            try
            {
                comp.CommandType = CommandType.Text;
                cnp.Open();
                SqlDataReader sdrp = comp.ExecuteReader();

                DataTable dtp = new DataTable("DATA");
                dtp.Load(sdrp);
                sdrp.Close();
                sdrp.Dispose();

                if (dtp.Rows.Count <= 0)
                {
                    dtp.Dispose();
                    comp.Dispose();
                    cnp.Close();
                    cnp.Dispose();
                    return "";

                }


                PATHMESAJ = dtp.Rows[0]["PATHMESAJ"].ToString();

                PATHMESAJ = PATHMESAJ.Replace(ConfigurationManager.AppSettings["SOURCEPATH"].ToString(), ConfigurationManager.AppSettings["TARGETPATH"].ToString());

                if (!PATHMESAJ.EndsWith("\\"))
                    PATHMESAJ += "\\";

                dtp.Dispose();
                comp.Dispose();
                cnp.Close();
                cnp.Dispose();
            }
            catch (Exception ex)
            {
                comp.Dispose();
                cnp.Close();
                return "HATA : " + ex.Message;
            }

            string path = PATHMESAJ + "MESAJ." + KASAKODU.PadLeft(3, '0');
            // OpenOrCreate opens an existing file for writing from its start, or creates the file
            // if it does not exist.
            FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
            StreamWriter msw = new StreamWriter(fs);

            msw.WriteLine(MESAJNO);
            msw.Flush();
            msw.Close();
            fs.Close();
            return "";


        }

        /// <summary>
        /// Accepts a name only when it contains none of the characters Path.GetInvalidFileNameChars
        /// reports, which include the directory separators, and is not made up solely of dots and
        /// spaces. For example, "007" passes, "a\b" fails on the backslash, and "..." fails because
        /// trimming leaves nothing. One- or two-character codes get zero padding before this check,
        /// so they always keep a character after trimming.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.Trim('.', ' ').Length > 0;
        }
        #endregion
        #region Çek


        /// <summary>
        /// Checks a CEKNO and returns one of several fixed texts: not found, not active, "0" for an
        /// amount of zero or less, or the amount itself as text. Only the first row is inspected.
        /// Any exception returns the fixed database text, because this catch ignores the exception
        /// object. That includes a NULL AKTIF or CEKTUTARI that Convert cannot turn into a bool or
        /// a double.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string ALISVERIS_CEK_KONTROL(string CEKNO)
        {
            string sonuc = "";
            DataSet ds = new DataSet("TBL");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            // The ;1 suffix is SQL Server syntax that selects procedure number 1 within a numbered
            // procedure group.
            SqlCommand cmd = new SqlCommand("SP_ALISVERIS_CEK_FIND;1", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@CEKNO", SqlDbType.VarChar, 20));
                cmd.Parameters["@CEKNO"].Value = CEKNO;
                cnn.Open();

                SqlDataReader sr = cmd.ExecuteReader();
                if (!sr.HasRows)
                    sonuc = "ALIŞ VERİŞ ÇEKİ BULUNMADI";
                else
                {
                    // HasRows is true on this branch, so this Read lands on the first row. A
                    // positive amount is returned through the column value's ToString, so its
                    // decimal separator follows the server's current culture.
                    sr.Read();
                    // AKTIF is tested before the amount, so an inactive record reports the
                    // inactive text even when its amount is positive.
                    if (!Convert.ToBoolean(sr["AKTIF"]))
                        sonuc = "AKTİF DEĞİL";
                    else
                        if (Convert.ToDouble(sr["CEKTUTARI"]) <= 0)
                        sonuc = "0";
                    else
                        sonuc = sr["CEKTUTARI"].ToString();
                }

                sr.Close();
                sr.Dispose();
                cmd.Dispose();
                cnn.Close();

            }
            catch
            {
                // This catch has no exception variable, so every failure, including a failure to
                // open the connection, gives this one fixed text.
                sonuc = "VERİ TABANI OKUNMADI";
                cnn.Close();

            }



            return sonuc;


        }
        /// <summary>
        /// Records a movement for a CEKNO. An empty subeAdi or cariKodu leaves that parameter out
        /// of the call. Both amounts are rounded to two places before binding: Math.Round takes the
        /// float widened to double and rounds halves to even, so 12.3456 is sent as 12.35. On
        /// failure the method returns "HATA : " plus the full exception text.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string ALISVERIS_CEK_HAREKETI_EKLE(
            string subeAdi,
            int kasaNo,
            string fisNo,
            string cekNo,
            string cariKodu,
            float tutar,
            float fisTutari)
        {
            string sResult = "";

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            // As in the other write methods, Application Name is set from USERCODE, and a missing
            // setting throws before the try.
            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString + ";Application Name=" + ConfigurationManager.AppSettings["USERCODE"].ToString());
            SqlCommand cmd = new SqlCommand("SP_ALISVERIS_CEK_HAREKETLERI_GALRAVIA_INSERT", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@KASANO", SqlDbType.Int).Value = kasaNo;
                cmd.Parameters.Add("@CEKNO", SqlDbType.VarChar, 50).Value = cekNo;
                cmd.Parameters.Add("@FISNO", SqlDbType.VarChar, 20).Value = fisNo;

                if (subeAdi != "")
                    cmd.Parameters.Add("@SUBEADI", SqlDbType.VarChar, 20).Value = subeAdi;

                if (cariKodu != "")
                    cmd.Parameters.Add("@CARIKODU", SqlDbType.VarChar, 20).Value = cariKodu;

                cmd.Parameters.Add("@TUTAR", SqlDbType.Float).Value = Math.Round(tutar, 2);
                cmd.Parameters.Add("@FISTUTARI", SqlDbType.Float).Value = Math.Round(fisTutari, 2);

                cnn.Open();

                cmd.ExecuteNonQuery();

                sResult = "OK";

                cmd.Dispose();
                cnn.Close();
                cnn.Dispose();
            }
            catch (Exception ex)
            {
                cnn.Close();
                sResult = "HATA : " + ex.ToString();
            }
            return sResult;

        }


        /// <summary>
        /// Makes the same checks as ALISVERIS_CEK_KONTROL but tests ISUSED instead of AKTIF. A
        /// record that is already used reports that text before its amount is considered. Not
        /// found, an amount of zero or less, and any exception each map to their own fixed strings.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string HEDIYE_CEK_KONTROL(string CEKNO)
        {
            string sonuc = "";
            DataSet ds = new DataSet("TBL");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_HEDIYE_CEK_FIND;1", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@CEKNO", SqlDbType.VarChar, 20));
                cmd.Parameters["@CEKNO"].Value = CEKNO;
                cnn.Open();

                SqlDataReader sr = cmd.ExecuteReader();
                if (!sr.HasRows)
                    sonuc = "HEDİYE ÇEK BULUNMADI";
                else
                {
                    sr.Read();
                    if (Convert.ToBoolean(sr["ISUSED"]))
                        sonuc = "DAHA ÖNCE KULLANLMIŞ";
                    else
                        if (Convert.ToDouble(sr["CEKTUTARI"]) <= 0)
                        sonuc = "0";
                    else
                        sonuc = sr["CEKTUTARI"].ToString();
                }

                sr.Close();
                sr.Dispose();
                cmd.Dispose();
                cnn.Close();

            }
            catch
            {
                sonuc = "VERİ TABANI OKUNMADI";
                cnn.Close();

            }



            return sonuc;


        }
        /// <summary>
        /// Calls the update procedure for a CEKNO, passing the usage date, document code and
        /// amount, and returns "OK" or the full exception text. Unlike HEDIYE_CEK_EKLE, the amount
        /// is sent without rounding.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string HEDIYE_CEK_INSERT(int KasaNo, DateTime Tarih, string BelgeKodu, float Tutar, string CekNo)
        {
            string sResult = "";

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString + ";Application Name=" + ConfigurationManager.AppSettings["USERCODE"].ToString());
            SqlCommand cmd = new SqlCommand("SP_HEDIYE_CEK_GALRAVIA_UPDATE", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@KASANO", SqlDbType.Int).Value = KasaNo;
                cmd.Parameters.Add("@CEKNO", SqlDbType.VarChar, 20).Value = CekNo;
                cmd.Parameters.Add("@KULLANILDIGITARIH", SqlDbType.DateTime).Value = Tarih;
                cmd.Parameters.Add("@FISFATURANO", SqlDbType.VarChar, 20).Value = BelgeKodu;
                cmd.Parameters.Add("@TUTAR", SqlDbType.Float).Value = Tutar;
                // @ACIKLAMA is always the fixed literal, not caller input.
                cmd.Parameters.Add("@ACIKLAMA", SqlDbType.VarChar, 4000).Value = "GALRAVIA";

                cnn.Open();
                cmd.ExecuteNonQuery();

                sResult = "OK";

                cmd.Dispose();
                cnn.Close();
                cnn.Dispose();
            }
            catch (Exception ex)
            {
                cnn.Close();
                sResult = "HATA : " + ex.ToString();
            }
            return sResult;
        }
        [WebMethod]
        [SoapHeader("Header")]
        public string HEDIYE_CEK_EKLE(
                 int KasaNo,
                string CekNo,
                string CariAdi,
                float Tutar
             )
        {

            string sResult = "";

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString + ";Application Name=" + ConfigurationManager.AppSettings["USERCODE"].ToString());
            SqlCommand cmd = new SqlCommand("SP_HEDIYE_CEK_GALRAVIA_INSERT", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@KASANO", SqlDbType.Int).Value = KasaNo;
                cmd.Parameters.Add("@CEKNO", SqlDbType.VarChar, 20).Value = CekNo;
                cmd.Parameters.Add("@CEKTUTARI", SqlDbType.Float).Value = Math.Round(Tutar, 2);
                cmd.Parameters.Add("@ACIKLAMA", SqlDbType.VarChar, 4000).Value = CariAdi;

                cnn.Open();
                cmd.ExecuteNonQuery();

                sResult = "OK";

                cmd.Dispose();
                cnn.Close();
                cnn.Dispose();
            }
            catch (Exception ex)
            {
                cnn.Close();
                sResult = "HATA : " + ex.ToString();
            }
            return sResult;


        }

        #endregion


        #region Sipariş

        /// <summary>
        /// Fills a DataSet through the adapter and returns Json.NET's DataSet form of it. That form
        /// is an object with one property per table (Fill names them Table, Table1 and so on), each
        /// holding an array of row objects. A database error is rethrown as a JsonException
        /// carrying the full exception text, so the client receives a SOAP fault rather than a HATA
        /// string.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string SIPARIS_TALEP_MAIN_LIST(string BelgeKodu)
        {

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";


            DataSet ds = new DataSet("SIPARIS");
            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlDataAdapter adap = new SqlDataAdapter("SP_SIPARIS_TALEP_MAIN_LIST", cnn);

            try
            {
                adap.SelectCommand.CommandType = CommandType.StoredProcedure;
                adap.SelectCommand.Parameters.Add(new SqlParameter("@BELGEKODU", SqlDbType.VarChar, 20));
                adap.SelectCommand.Parameters.Add(new SqlParameter("@SIPTYPE", SqlDbType.Int));
                // An empty BelgeKodu leaves @BELGEKODU without a value, and @SIPTYPE is always 0
                // here. A null BelgeKodu throws on .Length inside the try and comes back as the
                // JsonException.
                if (BelgeKodu.Length > 0)
                    adap.SelectCommand.Parameters["@BELGEKODU"].Value = BelgeKodu;
                adap.SelectCommand.Parameters["@SIPTYPE"].Value = 0;

                // Fill opens a closed connection by itself and closes it again afterwards. When
                // the connection is already open, Fill leaves it open, which is why Close is
                // called explicitly after Fill.
                cnn.Open();
                adap.Fill(ds);

                adap.Dispose();
                cnn.Close();
            }
            catch (Exception ex)
            {
                cnn.Close();
                throw new JsonException("HATA : " + ex.ToString());
            }

            return JsonConvert.SerializeObject(ds, Formatting.Indented);

        }


        /// <summary>
        /// Deletes by ID, with the int argument widened into the BigInt parameter. "OK" means only
        /// that the procedure ran without error, not that a matching row existed.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string SIPARIS_TALEP_MAIN_DELETE(int BelgeId)
        {
            string sResult = "";
            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_SIPARIS_TALEP_MAIN_DELETE", cnn);
            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.BigInt));
                cmd.Parameters["@ID"].Value = BelgeId;
                cnn.Open();
                cmd.ExecuteNonQuery();

                sResult = "OK";

                cmd.Dispose();
                cnn.Close();
                cnn.Dispose();
            }
            catch (Exception ex)
            {
                cnn.Close();
                sResult = "HATA : " + ex.ToString();
            }

            return sResult;


        }



        /// <summary>
        /// Lists the detail rows for BelgeKodu as DataSet JSON. Unlike the main list, the code is
        /// always sent, even when it is empty.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string SIPARIS_TALEP_DETAY_LIST(string BelgeKodu)
        {


            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            DataSet ds = new DataSet("DETAY");
            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlDataAdapter adap = new SqlDataAdapter("SP_SIPARIS_TALEP_DETAY_LIST", cnn);

            try
            {
                adap.SelectCommand.CommandType = CommandType.StoredProcedure;
                adap.SelectCommand.Parameters.Add(new SqlParameter("@BELGEKODU", SqlDbType.VarChar, 20));
                adap.SelectCommand.Parameters["@BELGEKODU"].Value = BelgeKodu;


                cnn.Open();
                adap.Fill(ds);

                adap.Dispose();
                cnn.Close();
            }
            catch (Exception ex)
            {
                cnn.Close();
                throw new JsonException("HATA : " + ex.ToString());
            }

            return JsonConvert.SerializeObject(ds, Formatting.Indented);



        }

        /// <summary>
        /// Lists the rows for depoId as DataSet JSON. Errors become a JsonException and reach the
        /// client as a SOAP fault.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string SIPARIS_MAIN_LIST(int depoId)
        {

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";


            DataSet ds = new DataSet("SIPARIS");
            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlDataAdapter adap = new SqlDataAdapter("SP_SIPARIS_MAIN_GALRAVIA_LIST", cnn);


            try
            {
                adap.SelectCommand.CommandType = CommandType.StoredProcedure;
                adap.SelectCommand.Parameters.Add(new SqlParameter("@DEPOID", SqlDbType.Int));
                adap.SelectCommand.Parameters["@DEPOID"].Value = depoId;


                cnn.Open();
                adap.Fill(ds);

                adap.Dispose();
                cnn.Close();
            }
            catch (Exception ex)
            {
                cnn.Close();
                throw new JsonException("HATA : " + ex.ToString());
            }

            return JsonConvert.SerializeObject(ds, Formatting.Indented);
        }

        [WebMethod]
        [SoapHeader("Header")]
        public string SIPARIS_MAIN_UPDATE(int belgeId)
        {

            string sResult = "";
            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString + ";Application Name=" + ConfigurationManager.AppSettings["USERCODE"].ToString());
            SqlCommand cmd = new SqlCommand("SP_SIPARIS_MAIN_GALRAVIA_UPDATE", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@DURUMU", SqlDbType.VarChar, 1));
                cmd.Parameters["@ID"].Value = belgeId;
                cmd.Parameters["@DURUMU"].Value = "I";

                cnn.Open();
                cmd.ExecuteNonQuery();

                sResult = "OK";

                cmd.Dispose();
                cnn.Close();
                cnn.Dispose();
            }
            catch (Exception ex)
            {
                cnn.Close();
                sResult = "HATA : " + ex.ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Returns the detail rows for belgeId as DataSet JSON, throwing a JsonException on error
        /// like the other SIPARIS lists.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string SIPARIS_DETAY_LIST(int belgeId)
        {

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            DataSet ds = new DataSet("DETAY");
            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlDataAdapter adap = new SqlDataAdapter("SP_SIPARIS_DETAY_GALRAVIA_LIST", cnn);

            try
            {
                adap.SelectCommand.CommandType = CommandType.StoredProcedure;
                adap.SelectCommand.Parameters.Add(new SqlParameter("@BELGEID", SqlDbType.Int));
                adap.SelectCommand.Parameters["@BELGEID"].Value = belgeId;

                cnn.Open();
                adap.Fill(ds);

                adap.Dispose();
                cnn.Close();
            }
            catch (Exception ex)
            {
                cnn.Close();
                throw new JsonException("HATA : " + ex.ToString());
            }

            return JsonConvert.SerializeObject(ds, Formatting.Indented);
        }
        #endregion

        #region Stok Bakiye

        /// <summary>
        /// A report keyed by BARKOD, bound as VarChar(20) and serialized through Serialize. The
        /// result is a JSON array, "[]" when nothing matches, or "HATA : " plus the exception
        /// message on error.
        /// </summary>
        [WebMethod]
        [SoapHeader("Header")]
        public string STOK_BAKIYE_REPORT(string BARKOD)
        {
            string sResult = "";
            DataSet ds = new DataSet("STOKBAKIYE");

            if (!HeaderControl())
                return "HATA : Hatalı Kullanıcı Bilgisi";

            SqlConnection cnn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
            SqlCommand cmd = new SqlCommand("SP_STOK_BAKIYE_REPORT", cnn);

            try
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@BARKOD", SqlDbType.VarChar, 20));
                cmd.Parameters["@BARKOD"].Value = BARKOD;

                cnn.Open();
                SqlDataReader sr = cmd.ExecuteReader();
                var results = Serialize(sr);
                sResult = JsonConvert.SerializeObject(results, Formatting.Indented);

                sr.Close();
                sr.Dispose();
                cmd.Dispose();
                cnn.Close();

            }
            catch (Exception ex)
            {
                sResult = "HATA : " + ex.Message;
                cnn.Close();
            }

            return sResult;
        }
        #endregion


    }


}
