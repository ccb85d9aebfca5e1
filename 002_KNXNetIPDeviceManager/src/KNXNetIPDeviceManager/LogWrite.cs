/*
 * Appends timestamped lines to per-day log files, one subfolder per category under a fixed root.
 * Each category method checks enableflag, takes a lock shared by all categories and passes its
 * subfolder to Add(log, strDirectory). That overload creates the folders and file as needed and
 * appends one line. Any failure inside Add is caught, and the line is lost without an error
 * reaching the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace KNXNetIPDeviceManager
{
    public class LogWrite
    {
        /// <summary>
        /// Checked before locking; false makes every category method do nothing, while both Add
        /// overloads ignore it.
        /// </summary>
        public static bool enableflag = true;
        /// <summary>
        /// One lock for all categories, so writes to different folders still run one at a time.
        /// </summary>
        private static readonly object lock_obj = new object();

        /// <summary>
        /// 写日志文件
        /// </summary>
        public static void Add(string log, string strDirectory)
        {
            try
            {
                String path = AppDomain.CurrentDomain.BaseDirectory;
                String logname = "";
                // The name is today's date as yyyyMMdd, so each day gets a new file; strDirectory
                // "log\\log_tcp" puts it in folder C:\User\Appdata\logs\log\log_tcp.
                logname = "C:\\User\\Appdata\\logs\\" + strDirectory + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".log";

                // Creates the whole missing folder chain, such as a category folder on its first
                // use.
                if (!Directory.Exists(Path.GetDirectoryName(logname)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logname));
                }
                if (!File.Exists(logname))
                {
                    using (FileStream fs = new FileStream(logname, FileMode.Create)) { fs.Close(); }
                }

                // Append mode keeps earlier lines of the day; the file is opened and closed on
                // every call.
                using (FileStream fs = new FileStream(logname, FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        // Each line is the local time in the culture's default format inside 【】,
                        // followed by the message.
                        sw.WriteLine(String.Format("【{0}】{1}", DateTime.Now, log));
                        sw.Flush();
                    }
                    fs.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes under Logs without taking the lock or checking enableflag.
        /// </summary>
        public static void Add(string log)
        {
            Add(log, "Logs");
        }

        /// <summary>
        /// Every Add_log_* method below follows this pattern and differs only in the subfolder it
        /// passes.
        /// </summary>
        public static void Add_log_common(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    Add(log, "log\\log_common");
                }
            }
        }

        public static void Add_log_mqtt(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    Add(log, "log\\log_mqtt");
                }
            }
        }

        public static void Add_log_MultiUdp(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    Add(log, "log\\log_MultiUdp");
                }
            }
        }

        public static void Add_log_unusual(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    Add(log, "log\\log_unusual");
                }
            }
        }

        public static void Add_log_tcp(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    Add(log, "log\\log_tcp");
                }
            }
        }
        public static void Add_log_agbox(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    Add(log, "log\\log_agbox");
                }
            }
        }

        public static void Add_log_Face(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    Add(log, "log\\log_face");
                }
            }
        }

        public static void Add_log_Face_Ex(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    Add(log, "log\\log_faceEx");
                }
            }
        }

        public static void Add_log_Shouhuan(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    Add(log, "log\\log_shouhuan");
                }
            }
        }

        public static void Add_log_Shouhuan_Ex(string log)
        {
            if (enableflag)
            {
                lock (lock_obj)
                {
                    Add(log, "log\\log_shouhuanEx");
                }
            }
        }

    }


}
