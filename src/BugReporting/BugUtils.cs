using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.IO.Compression;
using System.Linq;

namespace RoboCritters.BugReporting
{
    /// <summary>
    /// Packages an unhandled exception with the newest debug log and the public address into a .bug
    /// archive, then uploads it. All paths are relative to the working directory.
    /// </summary>
    class BugUtils
    {
        /// <summary>
        /// One shared instance, so codes drawn in quick succession do not repeat from the same
        /// time-based seed.
        /// </summary>
        private static Random random = new Random();
        private const string DebugLogFolder = "debug-logs";

        /// <summary>
        /// Serializes the object to an xml file
        /// </summary>
        /// <param name="path">output path to save the xml to</param>
        /// <param name="error">UnhandledError to serialize</param>
        public static void CreateXmlFile( string path, UnhandledError error )
        {
            // XmlSerializer needs a parameterless constructor; UnhandledError provides a private
            // one for this.
            XmlSerializer serializer = new XmlSerializer( typeof( UnhandledError ) );

            string txt = "";

            using ( var sw = new StringWriter() )
            {
                using ( var writer = new XmlTextWriter( sw ) { Formatting = Formatting.Indented } )
                {
                    serializer.Serialize( writer, error );
                    txt = sw.ToString();
                }
            }
            // Write file
            File.WriteAllText( path, txt );
        }

        public static long getTimestampMillis()
        {
            // The Unix epoch is in UTC. Subtracting it from UtcNow keeps the result independent of
            // the local time zone.
            DateTime epochStart = new System.DateTime( 1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc );
            // For example, one second after the epoch gives 1000.
            long timestamp = (long)(System.DateTime.UtcNow - epochStart).TotalMilliseconds;

            return timestamp;
        }

        public static void sendErrorZip( Exception e )
        {
            UnhandledError ce = new UnhandledError( e );
            var ts = System.Convert.ToString(getTimestampMillis());
            // The millisecond timestamp plus a 5-character code keeps names distinct within the
            // same millisecond. That gives 62^5, about 916 million, codes.
            string fileName = "Exception_" + ts + "_" + GetRandomCode( 5 ) + ".xml";
            string ipFileName = "ip.txt";

            // The XML is written to the working directory first and copied into the temp folder
            // below.
            BugUtils.CreateXmlFile( fileName, ce );

            // Get latest log file
            string latestLogFilename = null;
            if ( Directory.Exists( DebugLogFolder ) )
            {
                var directory = new System.IO.DirectoryInfo( DebugLogFolder );
                latestLogFilename = (from f in directory.GetFiles()
                                     orderby f.LastWriteTime descending
                                     select f).First().Name;
            }

            // Delete Bug Temp Folder 
            if ( Directory.Exists( "BugReport" ) )
            {
                // Cleared first so files left by an earlier report do not end up in this archive.
                Directory.Delete( "BugReport", true );
            }

            // Create Bug Temp Folder
            Directory.CreateDirectory( "BugReport" );

            // Copy log and bug xml file to bug temp folder
            File.Copy( fileName, "BugReport/" + fileName );
            if ( latestLogFilename != null )
            {
                File.Copy( DebugLogFolder + "/" + latestLogFilename, "BugReport/" + latestLogFilename );
            }

            // The service returns the address as plain text. Trim drops the trailing newline. A
            // network failure here throws before any archive exists.
            string ip = new WebClient().DownloadString("http://icanhazip.com").Trim();
            File.WriteAllText("BugReport/" + ipFileName, ip);
            // Archive bug temp folder
            string bugZip = "BugReport_" + ts + "_" + GetRandomCode( 5 ) + ".bug";
            // A second random code is drawn, so the archive name need not match the XML name's
            // code.
            ZipFile.CreateFromDirectory( "BugReport", bugZip );

            // Upload file, over TLS, with the account from the settings BUG_UPLOAD_USER and
            // BUG_UPLOAD_PASSWORD (environment variables)
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create( "ftp://crashdrop.example:21/" + bugZip );
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.EnableSsl = true;
                request.Credentials = new NetworkCredential( Environment.GetEnvironmentVariable( "BUG_UPLOAD_USER" ), Environment.GetEnvironmentVariable( "BUG_UPLOAD_PASSWORD" ) );
                using ( Stream upload = request.GetRequestStream() )
                {
                    upload.Write( File.ReadAllBytes( bugZip ) );
                }
                request.GetResponse().Close();
            }
            catch(WebException ex)
            {
                throw ex;
            }
            // Delete Bug Temp Folder 
            Directory.Delete( "BugReport", true );
                            
        }

        /// <summary>
        /// Generate a random code of letter and digits to append to files
        /// </summary>
        /// <param name="length">length of the code</param>
        /// <returns>randomly generated string</returns>
        public static string GetRandomCode( int length )
        {
            // 62 symbols: upper case, lower case and digits.
            var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var stringChars = new char[length];

            for ( int i = 0; i < stringChars.Length; i++ )
            {
                stringChars[i] = chars[random.Next( chars.Length )];
            }

            return new String( stringChars );
        }
    }

    /// <summary>
    /// The two public properties are the XML body of the report.
    /// </summary>
    [Serializable]
    public class UnhandledError
    {
        public string Message { get; set; }
        public string StackTrace { get; set; }

        /// <summary>
        /// Used only by XmlSerializer during deserialization.
        /// </summary>
        private UnhandledError()
        { }

        public UnhandledError( Exception ex )
        {
            this.Message = ex.Message;
            this.StackTrace = ex.StackTrace;
        }

        /// <summary>
        /// Message and trace are joined with no separator.
        /// </summary>
        public override string ToString()
        {
            return Message + StackTrace;
        }
    }
}
