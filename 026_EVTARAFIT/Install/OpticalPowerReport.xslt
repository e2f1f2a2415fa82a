<?xml version="1.0" encoding="utf-8"?>
<!-- OpticalPowerReport report template: the shared layout of Report.xslt. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="Report.xslt" />
</xsl:stylesheet>
