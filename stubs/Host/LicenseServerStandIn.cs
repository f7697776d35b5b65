// Stands in for the licence server that holds the License table (SerialNumber, ExpireDate, Company, Product, UserName): it always refuses.
using System;
using System.Data;

namespace LicenseServer
{
    public static class LicenseServerConnection
    {
        /// <summary>
        /// Never returns a table: the stand-in refuses every connection.
        /// </summary>
        public static DataTable ReadLicenseTable()
        {
            throw new InvalidOperationException("The licence server refused the connection.");
        }
    }
}
