<%@ Application Language="C#" Inherits="iSpyCentral.Global" %>
