<?xml version="1.0" encoding="utf-8"?>
<!-- Печатная форма сертификата; входные данные пишет XmlDumper.Dump(Certificate). -->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:p="http://www.cryptopro.ru/2001/Schema/WD1-PKI"
    exclude-result-prefixes="p">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:param name="current_year"/>
  <xsl:param name="uc_name"/>
  <xsl:param name="uc_empowered_person"/>
  <xsl:param name="uc_address"/>

  <xsl:template name="dn">
    <table border="1" cellspacing="0" cellpadding="3">
      <xsl:for-each select="p:rdn">
        <xsl:sort select="@p:order" data-type="number"/>
        <tr>
          <td><xsl:value-of select="p:rdn-attr/p:name"/></td>
          <td><xsl:value-of select="p:rdn-attr/p:value"/></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <xsl:template match="/p:certificate">
    <html>
      <head>
        <title>Сертификат</title>
      </head>
      <body>
        <p>Удостоверяющий центр <xsl:value-of select="$uc_name"/><br/><xsl:value-of select="$uc_address"/></p>
        <h2>Сертификат ключа проверки электронной подписи</h2>
        <table border="1" cellspacing="0" cellpadding="3">
          <tr><td>Серийный номер</td><td><xsl:value-of select="p:serial-number"/></td></tr>
          <tr><td>Действителен с</td><td><xsl:value-of select="p:validity/p:notBefore"/></td></tr>
          <tr><td>Действителен по</td><td><xsl:value-of select="p:validity/p:notAfter"/></td></tr>
        </table>

        <h3>Издатель</h3>
        <xsl:for-each select="p:issuer"><xsl:call-template name="dn"/></xsl:for-each>

        <h3>Владелец</h3>
        <xsl:for-each select="p:subject"><xsl:call-template name="dn"/></xsl:for-each>

        <h3>Открытый ключ</h3>
        <table border="1" cellspacing="0" cellpadding="3">
          <tr>
            <td>Алгоритм</td>
            <td><xsl:value-of select="p:subject-public-key-info/p:public-key-algorithm/p:algorithm/p:name"/> (<xsl:value-of select="p:subject-public-key-info/p:public-key-algorithm/p:algorithm/@p:id"/>)</td>
          </tr>
          <tr>
            <td>Параметры</td>
            <td><xsl:value-of select="p:subject-public-key-info/p:public-key-algorithm/p:parameters"/></td>
          </tr>
          <tr>
            <td>Значение</td>
            <td><tt><xsl:value-of select="p:subject-public-key-info/p:subject-public-key/p:value"/></tt></td>
          </tr>
        </table>

        <h3>Расширения</h3>
        <table border="1" cellspacing="0" cellpadding="3">
          <xsl:for-each select="p:extensions/p:extension">
            <tr>
              <td><xsl:value-of select="p:name"/><xsl:if test="@p:critical = 'yes'"> (критическое)</xsl:if></td>
              <td><pre><xsl:value-of select="p:value"/></pre></td>
            </tr>
          </xsl:for-each>
        </table>

        <h3>Подпись удостоверяющего центра</h3>
        <p><xsl:value-of select="p:signed-content/p:signature-algorithm/p:algorithm/p:name"/></p>
        <p><tt><xsl:value-of select="p:signed-content/p:signature-value/p:value"/></tt></p>

        <p>Уполномоченное лицо удостоверяющего центра: ____________________ / <xsl:value-of select="$uc_empowered_person"/> /
          «___» ______________ <xsl:value-of select="$current_year"/> г.</p>
        <p>М.П.</p>
        <p>Владелец сертификата: ____________________ / ____________________ /
          «___» ______________ <xsl:value-of select="$current_year"/> г.</p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
