<%@ Page Title="Configuration" Language="C#" MasterPageFile="~/admin/AdminMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.admin.config" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Configuration</h1>
    <p><label>Setting<br /><select id="ddlIdent" name="ddlIdent" onchange="location.href = 'config.aspx?ident=' + encodeURIComponent(this.options[this.selectedIndex].text)"><%= ListIdents %></select></label></p>
    <p id="help"><%= InitHelp %></p>
    <p><label>Value<br /><textarea id="txtValue" name="txtValue" rows="5" cols="60"><%= Server.HtmlEncode(InitVal) %></textarea></label></p>
    <p><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" /></p>
</asp:Content>
