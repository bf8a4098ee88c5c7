/*
 * Late-bound COM contract for a table store with connect, close, drop, insert, update, read and
 * row delete. Every operation but letTable reports success as a bool, and letTable returns one
 * ArrayList per row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace solvaZa.objectTTS.DB
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IObjectDB
    {
        bool conDB();
        bool cloDB();
        bool dropTableDB();
        /// <summary>
        /// insertDB takes a whole row as a FieldColumn list; updateDB takes one field and one key
        /// field.
        /// </summary>
        bool insertDB(List<FieldColumn> field, bool notEqual);
        bool updateDB(FieldColumn field, FieldColumn key);

        List<ArrayList> letTable(List<String> fields, String filter);

        bool deleteRowDB(String idField, Object value);

    }
}
