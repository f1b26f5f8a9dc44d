<?xml version="1.0" encoding="utf-8"?>
<!-- Full import config to a location-dataset-only config (DatasetCreate): a copy without policyDataset and reinsuranceDataset. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="utf-8" indent="no"/>
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
  <xsl:template match="policyDataset|reinsuranceDataset"/>
</xsl:stylesheet>
