/*
 * Table operations like those of IObjectDB but in string form: updates and deletes take a raw
 * query, letTable a field string and a filter, and insertDB a field string with an ArrayList of
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace solvaZa.objectTTS.DB
{
    public interface InterDB
    {
        bool connectDB();
        bool cloDB();
        bool dropTableDB();
        bool insertDB(String field, ArrayList value, bool notEqual, String filter);
        bool updateDB(String query);

        List<ArrayList> letTable(String fields, String filter);

        bool deleteRowDB(String query);

    }
}
