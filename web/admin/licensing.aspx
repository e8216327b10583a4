<%@ Page Title="Licensing" Language="C#" MasterPageFile="~/admin/AdminMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.admin.licensing" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Licensing</h1>
    <div id="license"><%= license %></div>
    <p><%= link %></p>
</asp:Content>
