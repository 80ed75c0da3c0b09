/*
 * Talks to a web server. Login posts the user and password fields to a page and returns the reply
 * as UTF-8 text. Upload first fetches a token from token.php through Login, then sends the file to
 * upload.php with that token and the file type in the query string.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Engine
{
    public class Client
    {
        public string ServerURL;
        public string User,Pass;
        
        public WebClient Web = new WebClient();
        
        public string Login(string url)
        {
            var src = new NameValueCollection();
            src.Add("user", User);
            src.Add("pass", Pass);
            var x = Web.UploadValues(ServerURL + url, src);
            return Encoding.UTF8.GetString(x);
        }

        public string Upload(string fname, string ftype)
        {
            var tk = Login("token.php");
            var ft = "&filetype=" + ftype;
            // An empty token reply is taken to mean the login failed, and an error string is
            // returned instead of throwing.
            if (tk.Length > 0)
            {
                var v = Web.UploadFile(ServerURL + "upload.php?token=" + tk + ft, fname);
                return Encoding.UTF8.GetString(v);
            }
            return "ERROR: USER/PASS invalid.";
        }
    }
}
