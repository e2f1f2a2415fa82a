<?xml version="1.0" encoding="utf-8"?>
<!-- Shared report layout of FiberChekPRO: turns any report XML of the report generators into an HTML page,
     one table per element with child elements, one row per value. Images held as base64 (elements whose name
     ends in "Base64", and CompanyLogo) are shown as pictures; other long values are left out. Each inspection's
     data island (XML_DATA_ISLAND) is written on a line of its own as the archive export reads it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />

  <xsl:template match="/">
    <html>
      <head>
        <title><xsl:value-of select="name(/*)" /></title>
        <style>
          body { font-family: <xsl:value-of select="(//Font)[1]" />, Arial, sans-serif; font-size: 10pt; }
          table { border-collapse: collapse; margin: 4px 0; }
          th, td { border: 1px solid #999; padding: 2px 6px; text-align: left; vertical-align: top; }
          .PASS { color: #33A544; } .FAIL { color: #FF0000; }
        </style>
      </head>
      <body>
        <h1><xsl:value-of select="name(/*)" /></h1>
        <xsl:if test="//PassFail">
          <h2 class="{(//Result)[1]}" style="color:{(//LargePassFailColor)[1]}"><xsl:value-of select="(//PassFail)[1]" /></h2>
        </xsl:if>
        <xsl:apply-templates select="/*" />
        <xsl:for-each select="//XML_DATA_ISLAND">
          <script type="text/javascript">
var sXmlDataIsland = "<xsl:value-of select="." />";
</script>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="*[*]">
    <table>
      <xsl:for-each select="@*">
        <tr><th><xsl:value-of select="name()" /></th><td><xsl:value-of select="." /></td></tr>
      </xsl:for-each>
      <xsl:for-each select="*[not(starts-with(name(), 'Hide')) and name() != 'XML_DATA_ISLAND']">
        <xsl:choose>
          <xsl:when test="*">
            <tr><th><xsl:value-of select="name()" /></th><td><xsl:apply-templates select="." /></td></tr>
          </xsl:when>
          <xsl:when test="substring(name(), string-length(name()) - 5) = 'Base64' or name() = 'CompanyLogo'">
            <tr><th><xsl:value-of select="name()" /></th><td><img src="data:image/png;base64,{normalize-space(.)}" alt="{name()}" /></td></tr>
          </xsl:when>
          <xsl:when test="string-length(.) &lt;= 2000">
            <tr><th><xsl:value-of select="name()" /></th><td><xsl:value-of select="." /></td></tr>
          </xsl:when>
        </xsl:choose>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
