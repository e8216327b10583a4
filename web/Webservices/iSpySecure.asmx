<%@ WebService Language="C#" Class="selviRel.Webservices.iSpySecure" %>
