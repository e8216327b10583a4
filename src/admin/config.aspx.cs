/*
 * Edits site content settings other than License: Page_Load builds the dropdown options and the
 * initial value and help text, and btnSave_Click writes the posted value back. On a postback the
 * save handler runs after Page_Load, so its InitVal replaces the one set during load.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using iSpyCentralDA;

namespace iSpyCentral.admin
{
    public class config : Page
    {
        public string ListIdents = "";
        public string InitVal;
        public string InitHelp;
        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("../login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }

            var db = new dbEntities(Shared.ConnStr);
            var lstContent = db.Contents.Where(p=>p.Name!="License").OrderBy(p => p.Name).ToList();
            var ident = "";
            if (Request.QueryString["ident"] != null)
            {
                ident = Request.QueryString["ident"];
            }
            // First throws if no content row other than License exists; the first row supplies the
            // defaults unless the ident query value names another row.
            Content firstOne = lstContent.First();
            InitVal = firstOne.Content1;
            InitHelp = firstOne.Help;
            foreach (Content c in lstContent)
            {
                ListIdents += "<option value=\"" + c.ID + "\"";
                if (ident == c.Name)
                {
                    ListIdents += " selected=\"selected\"";
                    InitVal = c.Content1;
                    InitHelp = c.Help;
                }
                ListIdents += " help=\"" + c.Help + "\">" + c.Name + "</option>";
            }
            db.Dispose();
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            var db = new dbEntities(Shared.ConnStr);
            var id = Convert.ToInt32(Request.Form["ddlIdent"]);
            // Excluding License here as well keeps that row out of reach of this form even if its
            // ID is posted.
            Content c = db.Contents.SingleOrDefault(p => p.ID == id && p.Name != "License");
            if (c != null)
            {
                c.Content1 = Request.Form["txtValue"];
                db.SaveChanges();
                InitVal = c.Content1;
            }
            db.Dispose();
        }
    }
}
