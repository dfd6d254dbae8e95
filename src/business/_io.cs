/*
 * Finds the application's base folder by probing candidate folders for a config.txt and stores it
 * in model.entity.directory_current. Every other method builds its paths from that shared field,
 * so find_directory_current should run before them. _config_value reads key~value settings from
 * that folder's config.txt. The read and write helpers load and save files under it, and log
 * appends time-stamped lines to a log file there.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DORROLOR.business
{
    public class _io
    {
        public static void find_directory_current()
        {
            model.entity.directory_current = Directory.GetCurrentDirectory();
            // The candidates are tried in turn: the current directory, the AppDomain base
            // directory and the entry assembly's folder, each also with a WEB_API subfolder. Once
            // a candidate holds config.txt, every later check passes and it is kept.
            if (!File.Exists(model.entity.directory_current + "/config.txt"))
            {
                model.entity.directory_current = Directory.GetCurrentDirectory()+"/WEB_API/";
            }
            if (!File.Exists(model.entity.directory_current + "/config.txt"))
            {
                model.entity.directory_current = System.AppDomain.CurrentDomain.BaseDirectory;
            }
            if (!File.Exists(model.entity.directory_current + "/config.txt"))
            {
                model.entity.directory_current = System.AppDomain.CurrentDomain.BaseDirectory+"/WEB_API";
            }
            if (!File.Exists(model.entity.directory_current + "/config.txt"))
            {
                model.entity.directory_current = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
            if (!File.Exists(model.entity.directory_current + "/config.txt"))
            {
                model.entity.directory_current = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)+ "/WEB_API";
            }
            if (!File.Exists(model.entity.directory_current + "/config.txt"))
            {
                // If no candidate held config.txt, the current directory is set again before
                // falling back to the running executable's folder.
                model.entity.directory_current = Directory.GetCurrentDirectory();
            }
            if (!File.Exists(model.entity.directory_current + "/config.txt"))
            {
                find_directory_current_service();
            }
            log("directory_current: " + model.entity.directory_current);
        }
        public static void find_directory_current_service()
        {
            var fileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            fileName = Path.GetDirectoryName(fileName);

            Console.WriteLine();
            log("Running exe address: "+fileName);
            // The executable's folder normally wins here. Only if it is empty is "C:" set, so
            // _config_value reads C:/config.txt, and a directory_current entry found there
            // replaces it.
            if (!string.IsNullOrEmpty(fileName))
            {
                model.entity.directory_current = fileName;
                return;
            }
            model.entity.directory_current = "C:";
            fileName = _config_value("directory_current");
            if (!string.IsNullOrEmpty(fileName))
            {
                model.entity.directory_current = fileName;
                return;
            }
        }
        public static string _config_value(string key)
        {
            try
            {
                string filename = model.entity.directory_current + "/config.txt";
                // Lines of two characters or fewer and lines starting with '#' are skipped. The
                // first line containing key followed by '~' is split on '~', and its first
                // non-empty part that is not the key is returned, so "port~8080" gives "8080" for
                // key "port". A missing file or no matching line throws inside the chain and
                // yields null.
                var line =
    File.ReadAllLines(filename)
        .Where(x => x.Length > 2 && x[0] != '#' && x.Contains(key + "~"))
        .FirstOrDefault().Split('~')
        .ToList()
        .Where(x => !string.IsNullOrEmpty(x) && x != key)
        .FirstOrDefault();
                return line;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }
        public static string read_text(string filename)
        {
            string path = model.entity.directory_current + "/";
            // A missing file gives an empty string, not null.
            if (!File.Exists(path + filename))
            {
                return "";
            }
            return File.ReadAllText(path + filename);
        }
        /// <summary>
        /// read_text
        /// </summary>
        public static string read_text(string dir_sub,string filename)
        {
            // dir_sub is joined to filename with no separator, so it must end with '/', as in
            // "views/" plus "a.html".
            string path = model.entity.directory_current + "/" + dir_sub;
            if (!File.Exists(path + filename))
            {
                return "";
            }
            return File.ReadAllText(path + filename);
        }
        /// <summary>
        /// read
        /// </summary>
        public static byte[] read(string dir_sub, string filename)
        {
            string path = model.entity.directory_current + "/" + dir_sub;
            // path always contains directory_current and a '/', so a '/' is always added. dir_sub
            // "data" with "a.bin" gives directory_current/data/a.bin. A missing file returns null,
            // unlike read_text.
            if (!string.IsNullOrEmpty(path)) path += "/";
            path += filename;
            if (!File.Exists(path))
            {
                return null;
            }
            return File.ReadAllBytes(path);
        }
        /// <summary>
        /// write
        /// </summary>
        public static void write(string dir_sub, string filename, string cnt)
        {
            string path = model.entity.directory_current + "/" + dir_sub;
            if (!string.IsNullOrEmpty(path)) path += "/";
            path += filename;
            // Existing content is replaced; the folder must already exist.
            File.WriteAllText(path, cnt);
        }
        /// <summary>
        /// Write_log
        /// </summary>
        public static void log(string cnt)
        {
            // Both calls go to the two-argument write, which appends, so each call adds one line
            // of the form "time<TAB>message". The time uses the current culture's format.
            write(model.entity.directory_current + "\\LANRERO_API_logs_serveice.txt", DateTime.Now.ToString() + "\t");
            write(model.entity.directory_current + "\\LANRERO_API_logs_serveice.txt", cnt + Environment.NewLine);
        }
        /// <summary>
        /// Write_log
        /// </summary>
        public static void write(string path,string cnt)
        {
            // The file is created if it does not exist yet.
            File.AppendAllText(path, cnt);
        }
    }
}
