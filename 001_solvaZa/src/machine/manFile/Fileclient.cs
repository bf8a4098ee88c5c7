using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace solvaZa.machine.manFile
{
    /// <summary>
    /// Files of a session folder reached as a local or shared folder. Names given to putFtp and
    /// deleteFtp are taken in the session folder, getFtp takes the path as given.
    /// </summary>
    public class Fileclient : ManagerFile<IEnumerator>
    {
        private string sessionPath = "";

        public Fileclient(string esessionPath)
        {
            sessionPath = esessionPath;
        }

        /// <summary>
        /// Connects: true when the session folder exists
        /// </summary>
        public bool conFtp()
        {
            return Directory.Exists(sessionPath);
        }

        public void closeFTP()
        {
        }

        /// <summary>
        /// Lines of the file nameIn, null when it is missing or cannot be read
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<string> getFtp(string nameIn)
        {
            try
            {
                if (!File.Exists(nameIn)) return null;
                return new List<string>(File.ReadAllLines(nameIn));
            }
            catch (Exception)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putFtp(string nameOut, List<string> fileOut)
        {
            try
            {
                File.WriteAllLines(Path.Combine(sessionPath, nameOut), (fileOut != null) ? fileOut : new List<string>());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Names of the files of the session folder, null when it cannot be listed
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEnumerator listFileFtp()
        {
            try
            {
                List<string> names = new List<string>();
                foreach (string f in Directory.GetFiles(sessionPath)) names.Add(getName(f));
                return names.GetEnumerator();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string getName(object elem)
        {
            return Path.GetFileName(elem.ToString());
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool deleteFtp(string nameDel)
        {
            try
            {
                string path = Path.Combine(sessionPath, nameDel);
                if (!File.Exists(path)) return false;
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
