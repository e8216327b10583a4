<%@ WebService Language="C#" Class="iSpyCentral.Webservices.iSpySecure" %>
