<%@ Page Title="Access denied" Language="C#" MasterPageFile="~/mobile/MobileMaster.master" AutoEventWireup="true" Inherits="iSpyCentral.mobile.Denied" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<div data-role="header"><h1>Access denied</h1></div>
<div data-role="content">
    <p>You do not have permission to view this page.</p>
    <p><a href="default.aspx" data-ajax="false">Home</a></p>
</div>
</asp:Content>
