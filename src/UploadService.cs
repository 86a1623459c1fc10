using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.Script.Services;
using System.Web.Services;

namespace UploadService
{
    /// <summary>
    /// Simple Upload/Download WebService
    /// 
    /// Provides upload/download
    /// And some basic extra features, such as writing base64 decoded image, eg: from signature pads
    /// </summary>
    [WebService(Namespace = "http://localhost/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [ScriptService]
    public class UploadService : WebService
    {

        [WebMethod]
        public void imgupload()
        {
            // Uploads image to remote dir
            FileStream fl = null;

            try
            {
                HttpFileCollection hfc = HttpContext.Current.Request.Files;
                if (hfc.Count > 0)
                {
                    string fname = HttpContext.Current.Request.Form["filename"];
                    string fpath = writable(inapp(HttpContext.Current.Request.PhysicalApplicationPath + fname.Replace("/", "\\")));

                    Stream data = hfc[0].InputStream;

                    Byte[] buffer = new Byte[data.Length];
                    int read = 0, n;
                    while (read < buffer.Length && (n = data.Read(buffer, read, buffer.Length - read)) > 0)
                    {
                        read += n;
                    }

                    fl = new FileStream(fpath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                    fl.Write(buffer, 0, buffer.Length);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error in imgupload:" + e.Message);
            }
            finally
            {
                if (fl != null) fl.Close();
            }

        }


        [WebMethod]
        public void imgwrite(string fname, string datauri)
        {
            // Save image to remote dir
            var decbuff = new byte[0];
            try
            {
                decbuff = Convert.FromBase64String(datauri);
            }
            catch (Exception e)
            {
                throw new Exception("Error in imgwrite:" + e.Message);
            }

            string fpath = writable(inapp(HttpContext.Current.Request.PhysicalApplicationPath + fname.Replace("/", "\\")));

            FileStream fl = null;
            BinaryWriter bw = null;

            try
            {
                fl = new FileStream(fpath, FileMode.Append, FileAccess.Write);
                bw = new BinaryWriter(fl);
                bw.Write(decbuff);
            }
            catch (Exception e)
            {
                throw new Exception("Error in imgwrite:" + e.Message);
            }
            finally
            {
                if (bw != null) bw.Close();
                if (fl != null) fl.Close();
            }
        }

        [WebMethod]
        public void txtwrite(string fname, string cname, string datatxt)
        {
            // Save text
            StreamWriter sw = null;
            try
            {
                var encType = System.Text.Encoding.GetEncoding(cname);

                if (cname == "UTF-8")
                {
                    encType = new System.Text.UTF8Encoding(false);
                }
                else if (cname == "UNICODE")
                {
                    encType = new System.Text.UnicodeEncoding(false, false);
                }

                string fpath = writable(inapp(HttpContext.Current.Request.PhysicalApplicationPath + fname.Replace("/", "\\")));

                sw = new StreamWriter(fpath, true, encType);
                sw.Write(datatxt);
            }
            catch (Exception e)
            {
                throw new Exception("Error in txtwrite:" + e.Message);
            }
            finally
            {
                if (sw != null) sw.Close();
            }
        }

        [WebMethod]
        public void download(string fname, string uri)
        {
            // Download file uri to remote dir
            BinaryReader br = null;
            FileStream fl = null;
            BinaryWriter bw = null;

            try
            {
                Uri from = new Uri(uri);
                if (from.Scheme != Uri.UriSchemeHttp && from.Scheme != Uri.UriSchemeHttps)
                {
                    throw new NotSupportedException("Only http and https uris can be downloaded.");
                }
                System.Net.WebClient wc = new System.Net.WebClient();
                br = new BinaryReader(wc.OpenRead(from));

                byte[] read = null;
                string fpath = writable(inapp(HttpContext.Current.Request.PhysicalApplicationPath + fname.Replace("/", "\\")));

                fl = new FileStream(fpath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                bw = new BinaryWriter(fl);
                do
                {
                    read = br.ReadBytes(1024);
                    bw.Write(read);
                }
                while (read.Length == 1024);
            }
            catch (Exception e)
            {
                throw new Exception("Error in download:" + e.Message);

            }
            finally
            {
                if (br != null) br.Close();
                if (bw != null) bw.Close();
                if (fl != null) fl.Close();
            }

        }

        [WebMethod]
        public void filecopy(string fname, string src)
        {
            try
            {
                string fsrc = inapp(HttpContext.Current.Request.MapPath(src));
                string fpath = writable(inapp(HttpContext.Current.Request.PhysicalApplicationPath + fname.Replace("/", "\\")));
                File.Copy(fsrc, fpath, true);
            }
            catch (Exception e)
            {
                throw new Exception("Error in filecopy:" + e.Message);
            }
        }

        [WebMethod]
        public void filedelete(string fname)
        {
            try
            {
                string fpath = inapp(HttpContext.Current.Request.PhysicalApplicationPath + fname.Replace("/", "\\"));
                File.Delete(fpath);
            }
            catch (Exception e)
            {
                throw new Exception("Error in filedelete:" + e.Message);
            }
        }

        [WebMethod]
        public void filemove(string fname, string src)
        {
            try
            {
                string fsrc = inapp(HttpContext.Current.Request.PhysicalApplicationPath + src.Replace("/", "\\"));
                string fpath = writable(inapp(HttpContext.Current.Request.PhysicalApplicationPath + fname.Replace("/", "\\")));
                File.Move(fsrc, fpath);
            }
            catch (Exception e)
            {
                throw new Exception("Error in filemove:" + e.Message);
            }
        }

        [WebMethod]
        public string getfilenames(string src)
        {
            // Recursively get all dirs and files concat.
            string ret = "";
            try
            {
                string fpath = inapp(HttpContext.Current.Request.PhysicalApplicationPath + src.Replace("/", "\\"));
                ret = getdir(fpath, ret).TrimEnd(',');
            }
            catch (Exception e)
            {
                throw new Exception("Error in getfilenames:" + e.Message);
            }
            return ret;
        }

        private static string inapp(string path)
        {
            string root = Path.GetFullPath(HttpContext.Current.Request.PhysicalApplicationPath).TrimEnd(Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(path);
            if (!string.Equals(full.TrimEnd(Path.DirectorySeparatorChar), root, StringComparison.OrdinalIgnoreCase)
                && !full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Path is outside the application folder.");
            }
            return full;
        }

        private static string writable(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (Array.IndexOf(new[] { ".aspx", ".asmx", ".ashx", ".asax", ".ascx", ".master", ".svc", ".config", ".cs", ".vb", ".dll" }, ext) >= 0)
            {
                throw new UnauthorizedAccessException("Server files (" + ext + ") can't be written.");
            }
            return path;
        }

        private String getdir(string dir, string ret)
        {
            string[] filedir = Directory.GetFiles(dir);
            string[] subdirs = Directory.GetDirectories(dir);

            foreach (string f in filedir)
            {
                ret = ret + f + ",";
            }

            foreach (string d in subdirs)
            {
                ret = getdir(d, ret);
            }

            return ret;
        }

    }


}
