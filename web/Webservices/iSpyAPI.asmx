<%@ WebService Language="C#" Class="selviRel.Webservices.iSpyAPI" %>
