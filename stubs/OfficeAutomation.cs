// A stand-in for the office suite's automation server, which OOoConvert reaches by COM as
// "com.sun.star.ServiceManager". It holds only the members that OOoConvert calls late-bound, and
// hands the conversion itself to LibreOffice: soffice --headless --convert-to EXT[:FILTER].
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace OfficeAutomation
{
    [ProgId("com.sun.star.ServiceManager")]
    public class ServiceManager
    {
        public object createInstance(string name)
        {
            if (name != "com.sun.star.frame.Desktop")
            {
                throw new ArgumentException("Unknown service: " + name);
            }
            return new Desktop();
        }

        public object Bridge_GetStruct(string name)
        {
            if (name != "com.sun.star.beans.PropertyValue")
            {
                throw new ArgumentException("Unknown struct: " + name);
            }
            return new PropertyValue();
        }
    }

    public class PropertyValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class Desktop
    {
        // Loading opens nothing yet: the document keeps the file's path until it is stored. Hidden
        // and ReadOnly need nothing, since soffice runs headless and only reads the file.
        public object loadComponentFromURL(string url, string target, int flags, object[] properties)
        {
            string path = PathOf(url);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Cannot load " + url, path);
            }
            return new Document(path);
        }

        // OOoConvert makes its URLs as "file:///" + the path, so what follows is the path.
        internal static string PathOf(string url)
        {
            return url.Substring("file:///".Length);
        }
    }

    public class Document
    {
        private string path;

        internal Document(string path)
        {
            this.path = path;
        }

        // soffice names its output after the source, so it converts into a folder of its own and
        // the one file that comes out is moved to the target.
        public void storeToURL(string url, object[] properties)
        {
            string target = Desktop.PathOf(url);
            string type = Path.GetExtension(target).TrimStart('.');
            bool overwrite = false;
            foreach (PropertyValue property in properties)
            {
                if (property.Name == "FilterName")
                {
                    type += ":" + property.Value;
                }
                else if (property.Name == "Overwrite")
                {
                    overwrite = (bool) property.Value;
                }
            }
            if (File.Exists(target) && !overwrite)
            {
                throw new IOException("The target exists: " + target);
            }
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(work);
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("soffice", "--headless --convert-to \"" + type + "\" --outdir \"" + work + "\" \"" + path + "\"");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                string error;
                using (Process soffice = Process.Start(start))
                {
                    soffice.StandardOutput.ReadToEndAsync();
                    error = soffice.StandardError.ReadToEnd();
                    soffice.WaitForExit();
                }
                // soffice ends with 0 even when it cannot convert: only a file tells success.
                string[] made = Directory.GetFiles(work);
                if (made.Length == 0)
                {
                    throw new IOException("soffice made no " + type + " file of " + path + ": " + error);
                }
                // As soffice does with its --outdir, a missing target folder is made.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(made[0], target, true);
            }
            finally
            {
                Directory.Delete(work, true);
            }
        }

        public void dispose()
        {
            path = null;
        }
    }
}
