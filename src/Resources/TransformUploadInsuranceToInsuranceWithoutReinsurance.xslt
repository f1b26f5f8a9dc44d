<?xml version="1.0" encoding="utf-8"?>
<!-- Full import config to one without reinsurance (InsuranceCreate after a failed or skipped reinsurance export): a copy without reinsuranceDataset. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="utf-8" indent="no"/>
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
  <xsl:template match="reinsuranceDataset"/>
</xsl:stylesheet>
