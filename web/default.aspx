<%@ Page Title="iSpy Central" Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" Inherits="iSpyCentral.Default" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>iSpy Central</h1>
    <asp:Panel ID="pnlNewSystem" runat="server">
        <p>This is a new system: <a href="newuser.aspx">create the administrator account</a>.</p>
    </asp:Panel>
    <p>Watch and manage your iSpy servers from anywhere. <a href="login.aspx">Log in</a> or <a href="newuser.aspx">create an account</a>.</p>
</asp:Content>
