// Part of the plain stand-in for the FastReport engine: the report dictionary, its parameters,
// connections and data sources, with only the members that FRCom calls.
using System.Collections.Generic;
using System.Data;

namespace FastReport.Data
{
    public class Dictionary
    {
        public List<DataConnectionBase> Connections { get; } = new List<DataConnectionBase>();
        public ParameterCollection Parameters { get; } = new ParameterCollection();
        /// <summary>Data registered by name that no connection's table took.</summary>
        internal List<TableDataSource> RegisteredData { get; } = new List<TableDataSource>();
    }

    public class Parameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public string Expression { get; set; }
    }

    public class ParameterCollection : List<Parameter>
    {
        public Parameter FindByName(string name)
        {
            return Find(p => p.Name == name);
        }
    }

    public class DataComponentBase
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class DataSourceBase : DataComponentBase
    {
        /// <summary>The rows the band prints.</summary>
        internal DataTable Table { get; set; }
    }

    public class TableDataSource : DataSourceBase
    {
        public string TableName { get; set; }
        public string SelectCommand { get; set; }
    }

    public class DataConnectionBase : DataComponentBase
    {
        public string ConnectionString { get; set; }
        public int CommandTimeout { get; set; }
        public DataSet DataSet { get; } = new DataSet();
        public List<TableDataSource> Tables { get; } = new List<TableDataSource>();
    }

    public class MsSqlDataConnection : DataConnectionBase
    {
    }
}
