// Stand-in for ADODB (msado15): the connection, recordset and field members that SAS calls.
// No OLE DB provider is registered on this machine, so Open always fails as ADO does when the
// provider is missing, and OpenSchema fails on the closed connection; the callers' own error paths then run.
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

        // Open never succeeds, so the connection is always closed: ADO error 3704, HRESULT 0x800A0E78.
        public Recordset OpenSchema(SchemaEnum Schema, object Restrictions, object SchemaID)
        {
            throw new COMException("Operation is not allowed when the object is closed.", unchecked((int)0x800A0E78));
        }

        public void Close()
        {
        }
    }

    public class ConnectionClass : Connection
    {
    }

    // OpenSchema never returns one here: the members exist for the callers, and a recordset is empty.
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
