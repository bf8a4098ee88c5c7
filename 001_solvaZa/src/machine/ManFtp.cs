using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using solvaZa.machine.connMachine;
using solvaZa.machine.manFile;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;

namespace solvaZa.machine
{
    /// <summary>
    /// Reads from a FTP server the files matched by the pattern "dir/name.ext" ("*" for any name or
    /// extension) into numbered rows, one for each line, as ManFile does for local files; writes and
    /// deletes files in the same folder.
    /// </summary>
    public class ManFtp
    {
        private ConnMachine<FTPparm> mach = null;
        private FTPclient ftp = null;
        private string dir = "";
        private string fileName = "";
        private string nameFile = "";
        private string extFile = "";
        private int row;
        private int rowfilter = 0;

        /**
         * Managing FTP
         */
        public ManFtp(ConnMachine<FTPparm> emachconn)
        {
            if (SignalState.isFlsecur())
            {
                mach = emachconn;
                // The folder keeps the separators given and its last one: the project's own server
                // takes "dir\sub\" paths only.
                fileName = mach.conn.filein;
                int ind = 0;
                // Without a "/" or "\" the files are looked for in the login folder of the user.
                if ((ind = fileName.LastIndexOfAny(new char[] { '/', '\\' })) != -1)
                {
                    dir = fileName.Substring(0, ind + 1);
                    fileName = fileName.Substring(ind + 1);
                }
                // Splits at the first dot, so "a.b.txt" gives name "a" and extension "b.txt".
                if ((ind = fileName.IndexOf(".")) != -1)
                {
                    nameFile = fileName.Substring(0, ind);
                    extFile = fileName.Substring(ind + 1);
                }
                ftp = new FTPclient(mach.conn.ipserver, dir, mach.conn.user, mach.conn.passw);
            }
            else
                SignalState.msgBox();
        }

        /**
         * Connect to the server
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool conFtp()
        {
            return ftp.conFtp();
        }

        /**
         * Close the connection
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void closeFTP()
        {
            ftp.closeFTP();
        }

        /**
         * Read the files selected: rows of one field, named by the file, with a line each, then the
         * row "EOF" numbered -1; filter is the number of rows sharing a row number. Null when the
         * folder cannot be listed.
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList getFtp(string filter, Usr ttsUsr)
        {
            IEnumerator list = ftp.listFileFtp();
            if (list == null) return null;
            ArrayList fileIn = new ArrayList();
            row = 1;
            rowfilter = 0;
            while (list.MoveNext())
            {
                string fileKey = list.Current.ToString();
                if (!selectFile(fileKey) || !ttsUsr.parseMachine<ConnMachine<FTPparm>>(mach, fileKey)) continue;
                List<string> lines = ftp.getFtp(dir + fileKey);
                if (lines == null) continue;
                foreach (string l in lines)
                {
                    writeRow(fileKey, l, filter, fileIn, ttsUsr);
                }
                row = -1;
                writeRow(fileKey, "EOF", filter, fileIn, ttsUsr);
            }
            return fileIn;
        }

        /**
         * Name and extension of the pattern, as ManFile selects them
         */
        private bool selectFile(string fileKey)
        {
            int ind = 0;
            if (fileKey.ToUpper().IndexOf(extFile.ToUpper()) == -1 && !extFile.Equals("*")) return false;
            if (nameFile.Equals("*")) return true;
            string newFileKey = fileKey;
            if (extFile.Equals("*") && (ind = fileKey.IndexOf(".")) != -1)
            {
                newFileKey = fileKey.Substring(0, ind + 1) + extFile;
            }
            return newFileKey.ToUpper().Equals(fileName.ToUpper());
        }

        /**
         * Add the row when the program accepts it
         */
        private void writeRow(string name, string rec, string filter, ArrayList fileIn, Usr ttsUsr)
        {
            FieldColumn outMacCol = new FieldColumn();
            outMacCol.row = row + "";
            outMacCol.nameField = name;
            outMacCol.objField = rec.Trim();
            if (ttsUsr.parseMachine<ConnMachine<FTPparm>>(mach, outMacCol))
            {
                ArrayList record = new ArrayList();
                record.Add(outMacCol);
                fileIn.Add(record);
                rowfilter++;
                // filter "3" makes three rows per number; non-numeric text throws here
                if (rowfilter == Convert.ToInt32(filter))
                {
                    rowfilter = 0;
                    row++;
                }
            }
        }

        /**
         * Send the file to the folder of the server
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putFtp(string nameOut, List<string> fileOut)
        {
            return ftp.putFtp(nameOut, fileOut);
        }

        /**
         * Erase the file from the folder of the server
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool deleteFtp(string nameDel)
        {
            return ftp.deleteFtp(nameDel);
        }
    }
}
