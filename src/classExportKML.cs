/*
 * Builds a KML snapshot that holds the latest position of each unit from the rota table, then
 * publishes it. ExportKML.run opens a SQL Server connection from the appSettings entries service,
 * db, user and pass. It reads one row per unit into Rota objects, writes them as Placemarks to the
 * local file it is given, and then calls uploadFileToFtp to send that file to the configured FTP
 * folder as gprs.kml. Exceptions inside run are caught and end up as text in its errorMessage out
 * parameter, which the export loop reports as status before it sleeps and repeats. CustomEventArgs
 * carries that status text to listeners.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SqlServer;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Xml;
using System.IO;
using System.Net;


using MelvaVik.Properties;

namespace MelvaVik
{
    
    /// <summary>
    /// Holds one position row as read by ExportKML.run. The constructor takes longitude before
    /// latitude, and callers must pass them in that order.
    /// </summary>
    public class Rota
    {
        protected int pPosicaoID;
        protected DateTime pData;
        protected Double pLongitude;
        protected Double pLatitude;
        protected long pUnitid;
        protected int pVelocidade;
        protected int pSatelites;
        protected int pRumo;

        public Rota(int posicaoID, long unitid, DateTime data, Double longitude, Double latitude, int velocidade, int rumo, int satelites)
        {
            pPosicaoID = posicaoID;
            pUnitid = unitid;
            pData = data;
            pVelocidade = velocidade;
            pLongitude = longitude;
            pLatitude = latitude;
            pRumo = rumo;
            pSatelites = satelites; 
        }

        public int PosicaoID
        {
            get { return pPosicaoID; }
            set { pPosicaoID = value; }
        }

        public DateTime Data
        {
            get { return pData; }
            set { pData = value; }
        }

        public Double Longitude
        {
            get { return pLongitude; }
            set { pLongitude = value; }
        }

        public Double Latitude
        {
            get { return pLatitude; }
            set { pLatitude = value; }
        }

        public long UnitId
        {
            get { return pUnitid; }
            set { pUnitid = value; }
        }

        public int Satelites
        {
            get { return pSatelites; }
            set { pSatelites = value; }
        }

        public int Rumo
        {
            get { return pRumo; }
            set { pRumo = value; }

        }

        public int Velocidade
        {
            get { return pVelocidade; }
            set { pVelocidade = value; }
        }

    }
    
    /// <summary>
    /// Has no fields: each run call opens its own connection and rewrites the file, so one instance
    /// serves every pass of the export loop.
    /// </summary>
    public class ExportKML
    {
        /// <summary>
        /// On success errorMessage ends empty. An exception in the query, the file writing or the
        /// upload replaces it with that exception's message. A failed upload leaves the upload's
        /// own message.
        /// </summary>
        public void run(string sourcefile, out string  errorMessage)
        { 
            errorMessage = string.Empty;
            // Declared outside the try so that the finally can close them.
            SqlConnection conn = null;
            SqlDataReader reader = null;
            
            try
            {
                  

                 // The four placeholders are filled in order from appSettings. A missing key
                 // formats as empty text.
                 string strConn = "Server={0};Database={1};uid={2};pwd={3};";

                 conn = new SqlConnection(string.Format(strConn,
                                        ConfigurationManager.AppSettings["service"],
                                        ConfigurationManager.AppSettings["db"],
                                        ConfigurationManager.AppSettings["user"],
                                        ConfigurationManager.AppSettings["pass"])
                                        );

                conn.Open();

                // Subquery A finds the latest data per unitid, and C finds the highest id at each
                // (unitid, data). Joining them keeps one id per unit, and the left join fetches
                // that full row. Example: unit 7 has id 10 at 08:00, and ids 11 and 12 at 09:00;
                // only id 12 is returned. Rows are ordered by unitid, so Placemarks follow that
                // order.
                string query = "select B.ID, B.data, B.unitid, B.data, B.latitude, B.longitude, B.velocidade, B.rumo, B.satelites " +
                                    "from ( select A.*, C.id as id from " +
                                       "( select unitid, max(data) as data from rota R group by unitid " +
                                       ") as A, " +
                                       "( select unitid, data, max(id) as id from rota R group by unitid, data ) C " +
                                       "where A.unitid = C.unitid and A.data = C.data " +
                                       " ) AUX left join rota B " +
                                       "on AUX.id = B.id " +
                                       "order by B.unitid";

                SqlCommand cmd = new SqlCommand(query, conn);
                reader = cmd.ExecuteReader();

                // All rows are buffered here, so the connection is closed before the file writing
                // and upload start.
                List <Rota > rota = new List<Rota>();

                while (reader.Read())
                {
                    // Each value is parsed from its string form. A NULL column gives empty text,
                    // Parse throws, and the run ends with that message in errorMessage.
                    int posicaoID = Int32.Parse(reader.GetValue(0).ToString());
                    long unitId = long.Parse(reader.GetValue(2).ToString());
                    int velocidade = Int32.Parse(reader.GetValue(6).ToString());
                    int rumo = Int32.Parse(reader.GetValue(7).ToString());
                    int satelites = Int32.Parse(reader.GetValue(8).ToString());
                    // Column 5 (B.longitude) goes to the longitude parameter and column 4
                    // (B.latitude) to latitude, matching the constructor order. Column 1 supplies
                    // the timestamp.
                    rota.Add(new Rota(posicaoID, unitId , DateTime.Parse(reader.GetValue(1).ToString()), Double.Parse(reader.GetValue(5).ToString()), Double.Parse(reader.GetValue(4).ToString()), velocidade, rumo, satelites) );
                }

                reader.Close();
                conn.Close();
 
                // FileMode.Create truncates an existing file, so each run replaces the previous
                // snapshot. The stream is closed when writer.Close closes the writer wrapped
                // around it.
                FileStream fs = new FileStream(sourcefile , FileMode.Create); 
                XmlTextWriter writer = new XmlTextWriter(fs, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;

                writer.WriteStartDocument();

                // <kml>
                writer.WriteStartElement("kml");
                writer.WriteAttributeString("xmlns", "http://earth.google.com/kml/2.0");
                writer.WriteComment("Generated by CynoTro v1.0!");

                // Asks KML clients that reload this document through a network link to wait at
                // least 10 seconds between refreshes.
                writer.WriteStartElement("NetworkLinkControl");
                writer.WriteStartElement("minRefreshPeriod");
                writer.WriteString("10");
                writer.WriteEndElement();
                writer.WriteEndElement();

                // A single Folder wraps all Placemarks. With no rows it is written empty, and the
                // file is still written and uploaded.
                writer.WriteStartElement("Folder");
                


                foreach (Rota r in rota)
                {
                
                    writer.WriteStartElement("Placemark");

                    writer.WriteStartElement("name");
                    writer.WriteString(r.UnitId.ToString() );
                    writer.WriteEndElement();

                    writer.WriteStartElement("description");
                    // The description is HTML. WriteCData keeps its tags unescaped so a KML viewer
                    // can render them. r.Data is formatted with the current culture.
                    string cvalue = string.Format("<b>Participante</b>: {0}<br/> " +
                         "<b>Data</b>: {1} <br/> " +
                         "<b>Velocidade</b>: {2} Km/h<br/> " +
                         "<b>Rumo</b>: {3}<br/> " +
                         "<b>Satélites</b>: {4}<br/>",
                        r.UnitId.ToString(), r.Data, r.Velocidade, r.Rumo , r.Satelites );
                    
                    writer.WriteCData(cvalue);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Style");
                    writer.WriteStartElement("IconStyle");
                    writer.WriteStartElement("color");
                    // The icon color depends only on speed: zero gets one color, and any other
                    // value, negative included, gets the other.
                    if (r.Velocidade == 0 )
                    {
                        writer.WriteString("ff0000ff");
                    }
                    else
                    {
                        writer.WriteString("ff00ff00");
                    }

                    writer.WriteEndElement();
                                   
                    writer.WriteStartElement("Icon");
                    writer.WriteStartElement("href");
                    // Every Placemark uses the same icon URL from settings. The x, y, w and h
                    // children below are fixed values.
                    writer.WriteString(Settings .Default .Path_Car_ICON  );
                    
                    writer.WriteEndElement();
                    writer.WriteStartElement("x");
                    writer.WriteString("352");
                    writer.WriteEndElement();
                    writer.WriteStartElement("y");
                    writer.WriteString("288");
                    writer.WriteEndElement();
                    writer.WriteStartElement("w");
                    writer.WriteString("32");
                    writer.WriteEndElement();
                    writer.WriteStartElement("h");
                    writer.WriteString("32");
                    writer.WriteEndElement();

                    // These three closes end Icon, IconStyle and Style in that order, so Point is
                    // written as a sibling of Style inside the Placemark.
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    writer.WriteStartElement("Point");
                    writer.WriteStartElement("altitudeMode");
                    writer.WriteString("clampToGround");
                    writer.WriteEndElement();
                    writer.WriteStartElement("coordinates");

                    // double.ToString follows the current culture, so a decimal-comma culture
                    // gives "-8,61" for -8.61. Replacing the comma restores the dot, because in
                    // KML coordinates a comma separates longitude, latitude and altitude.
                    string long1 = r.Longitude.ToString();
                    long1=long1.Replace (',','.');

                    string lat1 = r.Latitude.ToString();
                    lat1=lat1.Replace (',','.');

                    // KML orders coordinates as longitude, latitude, altitude. Altitude is fixed
                    // at 0.0, and the point is clamped to the ground in any case.
                    writer.WriteString(string.Format("{0},{1},0.0", long1, lat1) );
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    writer.WriteEndElement();



                }

                // Closes Folder. writer.Close then ends the still-open kml element and the
                // document and flushes to disk, which must happen before the upload reads the
                // file.
                writer.WriteEndElement();
                writer.Close();


                // The remote name is always gprs.kml, whatever the local file is called. It is
                // appended straight to Endereco_FTP, so that setting is expected to end with a
                // slash, as its default does.
                uploadFileToFtp(Settings.Default.Username_ftp,
                     Settings.Default.Password_ftp,
                     Settings.Default.Endereco_FTP + "gprs.kml",
                     sourcefile,
                     out errorMessage);

            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;

            }
            finally
            {
                // Closed here as well so that a failed read releases them; a close after the
                // close above does nothing, and any error from it is ignored, as run never throws.
                try
                {
                    if (reader != null)
                        reader.Close();
                    if (conn != null)
                        conn.Close();
                }
                catch (Exception)
                {

                }
            }
        }


        /// <summary>
        /// Sends the file with FTP STOR and returns true only when every chunk was written and both
        /// streams closed. The URI, the FileInfo length and the file open all run before the try. A
        /// malformed address or a missing file therefore throws to the caller instead of setting
        /// errorMessage; run catches it in its own handler.
        /// </summary>
        public bool uploadFileToFtp(string user, string pass, string uploadpath, string sourcefilepath, out string errorMessage)
        {
            bool retorno = false;
            errorMessage = string.Empty;

            FileInfo fileInf = new FileInfo(sourcefilepath);
            FtpWebRequest ftpWebRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri(uploadpath));
            ftpWebRequest.Credentials = new NetworkCredential(user, pass);
            // With KeepAlive off, the control connection closes after this request, so each export
            // pass logs in again.
            ftpWebRequest.KeepAlive = false;
            ftpWebRequest.Timeout = 20000;
            ftpWebRequest.Method = "STOR";
            // Binary mode sends the bytes unchanged, without line-ending conversion.
            ftpWebRequest.UseBinary = true;
            ftpWebRequest.ContentLength = fileInf.Length;

            // Copies in 2048-byte chunks. Example: a 5000-byte file goes out as 2048, 2048 and 904
            // bytes, and the fourth Read returns 0, which ends the loop.
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            

            // Stream to which the file to be upload is written
            FileStream fs = fileInf.OpenRead();
            Stream strm = null;

            try
            {
                strm = ftpWebRequest.GetRequestStream();
                // Read from the file stream 2kb at a time
                
                int contentLen = fs.Read(buff, 0, buffLength);

                // Till Stream content ends
                while (contentLen != 0)
                {
                    // Write Content from the file stream to the FTP Upload Stream
                    strm.Write(buff, 0, contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }

                // Close the file stream and the Request Stream
                strm.Close();
                strm.Dispose();

                fs.Close();
                fs.Dispose();
                
                

                // Reached only when every chunk was written and both streams closed without an
                // exception.
                retorno = true;
            }
            catch (Exception ex)
            {
                retorno = false;
                errorMessage = ex.Message;


            }
            finally
            {
                // The file and the request stream are closed again here so they are released on
                // failure as well; the second close after success is caught and ignored.
                try
                {
                    fs.Close();
                    fs.Dispose();
                    if (strm != null)
                        strm.Close();
                }
                catch (Exception)
                {

                }
            }

            return retorno;

        }
    }

    /// <summary>
    /// Carries one status string from SyncProcess to its listeners. Message is a method, not a
    /// property, so callers need parentheses.
    /// </summary>
    public class CustomEventArgs : EventArgs
    {
        public CustomEventArgs(String m)
        {
            message = m;
        }

        private String message;
        public String Message()
        {
            return message;
        }


    }
}
