using System.Data;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using UnityEngine;

//Data Table classes These tables hold the data and can be returned by the query methods Each row contains a
//dictionary of names and values A table contains a list of the columns names and a list of the rows

public class DataRow : Dictionary<string, object> {
    public new object this[string column] {
        get { return ContainsKey(column) ? base[column] : null; }
        set {
            if (ContainsKey(column)) {
                base[column] = value;
            }
            else {
                Add(column, value);
            }
        }
    }
}
public class DataTable {

    public DataTable() {
        Columns = new List<string>();
        Rows = new List<DataRow>();
    }
    public List<string> Columns { get; set; }
    public List<DataRow> Rows { get; set; }
    public DataRow this[int row] {
        get { return Rows[row]; }
    }

    public void AddRow(object[] values) {
        if (values.Length != Columns.Count) throw new System.IndexOutOfRangeException("The number of values in the row must match the number of column");
        var dr = new DataRow();
        for (var i = 0; i < values.Length; i++) {
            dr[Columns[i]] = values[i];
        }
        Rows.Add(dr);
    }
}
