/*
 * Generic contract whose file operations move contents as lists of strings. The listing comes back
 * as the type argument IT, and getName takes one listed element as object; the other operations
 * report success as a bool.
 */
using System;
using System.Collections.Generic;

namespace solvaZa.machine.manFile
{
    public interface ManagerFile<IT>
    {
        List<string> getFtp(String nameIn);

        bool putFtp(String nameOut, List<String> fileOut);

        IT listFileFtp();

        string getName(object elem);

        bool deleteFtp(String nameDel);

        bool conFtp();

        void closeFTP();

    }
}
