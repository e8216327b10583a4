<%@ Page Title="Permissions" Language="C#" MasterPageFile="~/admin/AdminMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.admin.AccessControl" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Permissions</h1>
    <h2>People with access to your servers</h2>
    <%= AccessList %>
    <h2>Servers you have access to</h2>
    <%= AccessList2 %>
    <script type="text/javascript">
        var ids = [<%= ids %>];
        function DenyAccess(id) {
            if (confirm("Remove this access permission?"))
                location.href = "access.aspx?task=removeaccess&AccessID=" + id;
        }
    </script>
</asp:Content>
