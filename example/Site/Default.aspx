<%@ Page Language="C#" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="WebParts" Namespace="System.Web.UI.WebControls.WebParts" Assembly="System.Web.WebParts" %>
<%@ Register TagPrefix="PromotedLinks" Namespace="MilaDor.PromotedLinks.Common.WebParts.PromotedLinks" Assembly="MilaDor.PromotedLinks.Common" %>
<%@ Register TagPrefix="NewMessage" Namespace="MilaDor.SPTwitter.WebParts.NewMessage" Assembly="MilaDor.SPTwitter.WebParts" %>
<%@ Register TagPrefix="AllMessages" Namespace="MilaDor.SPTwitter.WebParts.AllMessages" Assembly="MilaDor.SPTwitter.WebParts" %>
<%@ Register TagPrefix="MyMessages" Namespace="MilaDor.SPTwitter.WebParts.MyMessages" Assembly="MilaDor.SPTwitter.WebParts" %>
<%@ Register TagPrefix="TwitterRollup" Namespace="MilaDor.TwitterRollup.WebParts.TwitterRollup" Assembly="MilaDor.TwitterRollup.WebParts" %>
<%@ Register TagPrefix="MetroWeather" Namespace="MilaDor.Weather.MetroWeather" Assembly="MilaDor.Weather.MetroWeather" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>MilaDor web parts</title>
</head>
<body>
  <form id="Form" runat="server">
    <SharePoint:FormDigest runat="server" />
    <SharePoint:SPWebPartManager ID="WebPartManager" runat="server" />
    <WebParts:WebPartZone ID="iGoogleZone" HeaderText="iGoogle Zone" runat="server">
      <ZoneTemplate>
        <PromotedLinks:PromotedLinks ID="PromotedLinks" Title="Promoted Links" ListName="Promoted Links" TileBGColour="#2d89ef" runat="server" />
        <NewMessage:NewMessage ID="NewMessage" Title="New Message" runat="server" />
        <AllMessages:AllMessages ID="AllMessages" Title="All Messages" NumberOfTweets="2" runat="server" />
      </ZoneTemplate>
    </WebParts:WebPartZone>
    <WebParts:WebPartZone ID="MainZone" HeaderText="Main Zone" runat="server">
      <ZoneTemplate>
        <MyMessages:MyMessages ID="MyMessages" Title="My Messages" NumberOfTweets="10" runat="server" />
        <TwitterRollup:TwitterRollup ID="TwitterRollup" Title="Twitter Rollup" Account="milador,spdev" Tweets="5" CacheTTL="60" runat="server" />
        <MetroWeather:MetroWeather ID="MetroWeather" Title="Metro Weather" WeatherLocation="London{Home},blue;Sydney,green" NumDays="3"
          ApiKey="example-key" XsltPath="http://localhost:8080/Style Library/MilaDor.Weather/xsl/MetroWeather.xslt" WeatherDisplayType="Horizontal" runat="server" />
      </ZoneTemplate>
    </WebParts:WebPartZone>
  </form>
</body>
</html>
