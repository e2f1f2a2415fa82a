<?xml version="1.0" encoding="utf-8"?>
<!-- BT edition inspection record (EldeLorXMLGenerator, InspectionReport.CreateEldeLorXML): turns the generator's
     FCProBTXML into the session XML. The record is one S111:hht element inside S111:session; after the transform
     the generator puts the MD5 of the text from <S111:session to </S111:hht> in place of EnCoDeRsTrInG. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:S111="urn:S111">
  <xsl:output method="xml" encoding="utf-8" indent="yes" />

  <xsl:template match="/FCProBTXML">
    <S111:session>
      <S111:hht encoder="EnCoDeRsTrInG">
        <xsl:copy-of select="InspectionResult/*" />
      </S111:hht>
    </S111:session>
  </xsl:template>
</xsl:stylesheet>
