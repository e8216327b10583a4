<%@ WebService Language="C#" Class="iSpyCentral.Webservices.iSpyAPI" %>
