<?xml version="1.0" encoding="utf-8"?>
<!-- Печатная форма запроса на сертификат; входные данные пишет XmlDumper.Dump(CertificateRequest). -->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:p="http://www.cryptopro.ru/2001/Schema/WD1-PKI"
    exclude-result-prefixes="p">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:param name="current_year"/>
  <xsl:param name="uc_name"/>
  <xsl:param name="uc_empowered_person"/>
  <xsl:param name="uc_address"/>
  <xsl:param name="trust_portal_request" select="false()"/>
  <xsl:param name="subject_fio"/>
  <xsl:param name="show_secret_phrase" select="false()"/>
  <xsl:param name="secret_phrase"/>

  <xsl:template match="/p:request">
    <html>
      <head>
        <title>Запрос на сертификат</title>
      </head>
      <body>
        <p>В удостоверяющий центр <xsl:value-of select="$uc_name"/><br/><xsl:value-of select="$uc_address"/></p>
        <h2>Запрос на сертификат ключа проверки электронной подписи</h2>
        <xsl:if test="$trust_portal_request">
          <p>Запрос на сертификат клиента Портала доверенных услуг.</p>
        </xsl:if>

        <h3>Владелец сертификата</h3>
        <table border="1" cellspacing="0" cellpadding="3">
          <xsl:for-each select="p:subject/p:rdn">
            <xsl:sort select="@p:order" data-type="number"/>
            <tr>
              <td><xsl:value-of select="p:rdn-attr/p:name"/></td>
              <td><xsl:value-of select="p:rdn-attr/p:value"/></td>
            </tr>
          </xsl:for-each>
        </table>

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

        <h3>Атрибуты запроса</h3>
        <table border="1" cellspacing="0" cellpadding="3">
          <xsl:for-each select="p:attributes/p:attribute">
            <tr>
              <td><xsl:value-of select="p:name"/></td>
              <td>
                <xsl:value-of select="p:value"/>
                <xsl:value-of select="p:enrollment-provider/p:csp-name/p:value"/>
                <xsl:for-each select="p:client-info/*">
                  <xsl:value-of select="."/><br/>
                </xsl:for-each>
                <xsl:for-each select="p:extensions/p:extension">
                  <b><xsl:value-of select="p:name"/></b>
                  <xsl:if test="@p:critical = 'yes'"> (критическое)</xsl:if>
                  <pre><xsl:value-of select="p:value"/></pre>
                </xsl:for-each>
              </td>
            </tr>
          </xsl:for-each>
        </table>

        <xsl:if test="$show_secret_phrase">
          <p>Ключевая фраза: <b><xsl:value-of select="$secret_phrase"/></b></p>
        </xsl:if>

        <p>Владелец сертификата: ____________________ / <xsl:value-of select="$subject_fio"/> /
          «___» ______________ <xsl:value-of select="$current_year"/> г.</p>
        <p>Уполномоченное лицо удостоверяющего центра: ____________________ / <xsl:value-of select="$uc_empowered_person"/> /
          «___» ______________ <xsl:value-of select="$current_year"/> г.</p>
        <p>М.П.</p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
