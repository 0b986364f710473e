// Stand-in for ADODB (msado15): the connection, recordset and field members that 008_SAS calls.
// No OLE DB provider is registered on this machine, so Open always fails as ADO does when the
// provider is missing; the callers' own error paths then run.
using System.Runtime.InteropServices;

namespace ADODB
{
    public enum SchemaEnum
    {
        adSchemaColumns = 4,
        adSchemaTables = 20
    }

    public enum ConnectOptionEnum
    {
        adConnectUnspecified = -1
    }

    public class Connection
    {
        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            // ADO error 3706, HRESULT 0x800A0E7A.
            throw new COMException("Provider cannot be found. It may not be properly installed.", unchecked((int)0x800A0E7A));
        }

        public Recordset OpenSchema(SchemaEnum Schema, object Restrictions, object SchemaID)
        {
            return new Recordset();
        }

        public void Close()
        {
        }
    }

    public class ConnectionClass : Connection
    {
    }

    // The only recordsets here come from OpenSchema, which is never reached after Open fails:
    // they are empty.
    public class Recordset
    {
        public bool EOF
        {
            get { return true; }
        }

        public Fields Fields { get; } = new Fields();

        public void MoveNext()
        {
        }
    }

    public class Fields
    {
        public Field this[object Index]
        {
            get { return new Field(); }
        }
    }

    public class Field
    {
        public object Value { get; set; }
    }
}
