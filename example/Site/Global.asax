<%@ Application Inherits="MilaDor.Example.Global" %>
