<%@ Page Title="About" Language="C#" MasterPageFile="~/admin/AdminMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.admin.About" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>About</h1>
    <p>iSpy Central lets you watch and manage your iSpy servers from anywhere.</p>
</asp:Content>
