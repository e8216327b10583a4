<%@ WebService Language="C#" Class="iSpyCentral.Webservices.UserAdmin" %>
