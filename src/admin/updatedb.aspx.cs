/*
 * Brings the SQL Server Compact database in App_Data up to the expected schema: tables are created
 * when absent, then columns added when absent, and every step appends an HTML line to Results for
 * the page to show. Each check queries INFORMATION_SCHEMA before changing anything, so running the
 * page again reports the objects as existing instead of recreating them. CheckAddTables and
 * CheckAddColumns each open and close their own connection.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace iSpyCentral.admin
{
    public class updatedb : Page
    {
        protected HtmlForm form1;
        /// <summary>
        /// Accumulates the HTML progress log across all steps of one request.
        /// </summary>
        public string Results;


        protected void Page_Load(object sender, EventArgs e)
        {
            CheckDB(Server.MapPath("/App_Data/db.sdf"));
        }

        public void CheckDB(string dbpath)
        {
            CheckAddTables(dbpath);
            CheckAddColumns(dbpath);
        }

        private void CheckAddTables(string path)
        {
            string connString = @"Data Source=" + path;
            Results += "Path: " + connString + "<br/>";
            var cn = new SqlCeConnection(connString);
            cn.Open();
            //api
            CheckTable(cn, "APIPermissions", "CREATE TABLE [APIPermissions] ([Id] INT IDENTITY (1, 1) NOT NULL,[APIAccessID] INT NOT NULL, [UserID] INT NOT NULL, [Token] NVARCHAR(50) NOT NULL,[CreatedDate] DATETIME NOT NULL, PRIMARY KEY([Id]));");
            // Creation order between these two tables does not matter because the scripts declare
            // no foreign keys.
            CheckTable(cn, "APIAccess", "CREATE TABLE [APIAccess] ([Id]          INT              IDENTITY (1, 1) NOT NULL,[UserID]      INT              NOT NULL,[AccessKey]   UNIQUEIDENTIFIER NOT NULL,[CreatedDate] DATETIME         NOT NULL,[Active]      BIT              NOT NULL,[Name]        NVARCHAR (50)    NOT NULL,PRIMARY KEY ([Id]));");
            cn.Close();
            Results += "<br/>Finished";
        }

        private void CheckTable(SqlCeConnection conn, string tableName, string createScript)
        {

            Results += "Checking Table "+tableName+": ";
            if (!IsValidTable(conn, tableName))
            {
                using (var createCommand = new SqlCeCommand(createScript, conn))
                {
                    createCommand.ExecuteNonQuery();
                }
                Results += "Created<br/>";
            }
            else
            {
                Results += "Exists<br/>";
            }
        }

        private void CheckAddColumns(string path)
        {
            string connString = @"Data Source=" + path;
            Results += "Path: " + connString + "<br/>";
            var cn = new SqlCeConnection(connString);
            cn.Open();
            //account
            if (!IsValidField(cn, "Users", "UseSSL"))
            {
                Results += "Adding Fields:<br/>";
                // NOT NULL DEFAULT 0 lets the column be added to a table that already has rows,
                // which all receive 0.
                AddField(cn, "Users", "UseSSL", "bit", "0");
                AddField(cn, "Users", "Newsletter", "bit", "0");
            }
            else
            {
                Results += "Already Exists";
            }
            cn.Close();
            Results += "Finished";
        }

        private bool IsValidTable(SqlCeConnection objCon, string tableName)
        {
            Results += "Checking table: " + tableName + "<br/>";
            // A table counts as existing when at least one column row names it; ExecuteScalar
            // returns null when the query yields no rows.
            using (var objCmdSelect = new SqlCeCommand("SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TABLENAME", objCon))
            {
                // The name goes in as a parameter rather than being spliced into the SQL text.
                objCmdSelect.Parameters.Add("@TABLENAME", SqlDbType.NVarChar, 128).Value = tableName;
                return (objCmdSelect.ExecuteScalar() != null);
            }
        }

        private bool IsValidField(SqlCeConnection objCon, string tableName, string columnName)
        {
            Results += "Checking field: " + tableName + "/" + columnName + "<br/>";
            using (var objCmdSelect = new SqlCeCommand("SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TABLENAME AND COLUMN_NAME = @COLUMNNAME", objCon))
            {
                objCmdSelect.Parameters.Add("@TABLENAME", SqlDbType.NVarChar, 128).Value = tableName;
                objCmdSelect.Parameters.Add("@COLUMNNAME", SqlDbType.NVarChar, 128).Value = columnName;
                return (objCmdSelect.ExecuteScalar() != null);
            }
        }

        private void AddField(SqlCeConnection objCon, string tableName, string columnName, string columnType, string defaultValue)
        {
            // Table and column names cannot be bound as parameters, so the statement is built by
            // concatenation; the default value is inserted as literal SQL.
            var objCmdSelect = new SqlCeCommand("ALTER TABLE " + tableName + " ADD " + columnName + " " + columnType + " NOT NULL DEFAULT " + defaultValue, objCon);
            objCmdSelect.ExecuteNonQuery();
            Results += " [" + tableName + "/" + columnName + "]<br/>";
        }
    }
}
