<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the Locations that MetroWeather builds into HTML: one block per Location, in its colour,
     with its current weather and its forecast days. Temperatures hold "&deg;", written as is. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/Locations">
    <div class="MetroWeather {@DisplayType}">
      <xsl:for-each select="Location">
        <div class="Location" style="background-color:{Colour}">
          <h3 class="Name"><xsl:value-of select="Name" /></h3>
          <div class="Time"><xsl:value-of select="Time" /></div>
          <div class="Condition"><span class="climacon {WeatherCode}"></span><xsl:value-of select="WeatherCode" /></div>
          <div class="Wind"><xsl:value-of select="WindDirection" />&#160;<xsl:value-of select="WindSpeed" /></div>
          <div class="CurrentTemp"><xsl:value-of select="CurrentTemp" disable-output-escaping="yes" /></div>
          <div class="MinMax">
            <xsl:value-of select="CurrentMinTemp" disable-output-escaping="yes" />&#160;<xsl:value-of select="CurrentMaxTemp" disable-output-escaping="yes" />
          </div>
          <ul class="Forecast">
            <xsl:for-each select="Forcast/DayOfWeek">
              <li>
                <span class="Day"><xsl:value-of select="Day" /></span>
                <span class="climacon {WeatherCode}"></span><xsl:value-of select="WeatherCode" />
                <span class="Wind"><xsl:value-of select="WindDirection" />&#160;<xsl:value-of select="WindSpeed" /></span>
                <span class="MaxTemp"><xsl:value-of select="MaxTemp" disable-output-escaping="yes" /></span>
              </li>
            </xsl:for-each>
          </ul>
        </div>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
