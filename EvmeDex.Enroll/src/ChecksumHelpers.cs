/*
 * Checks the control digits of an INN (10 or 12 digits) and of an OGRN (13 or 15 digits),
 * returning false for any other length and for a string of only zeros. Single characters are read
 * with int.Parse and prefixes with long.Parse, so the caller must pass digits only, and a null
 * argument fails at the Length check with NullReferenceException. EtpClientIdFormatNPR calls both
 * methods after a regular expression has checked the length and digit form.
 */
using System;

namespace EvmeDex.Enroll
{
  /// <summary>
  /// Вспомогательный класс, производящий проверку контрольных сумм идентификаторов субъектов криптографических операций. 
  /// </summary>
  public static class ChecksumHelpers
  {
    /// <summary>
    /// Выполняет проверку контрольной суммы ИНН.
    /// </summary>
    /// <param name="inn">ИНН организации или физического лица.</param>
    /// <returns>true, если контрольная сумма ИНН корректна, в противном случае - false.</returns>
    public static bool IsInnChecksumValid(string inn)
    {
      // Ten digits: the first nine are weighted and summed, and the sum is reduced mod 11 and then
      // mod 10, so a remainder of 10 becomes 0. The result must equal the tenth digit. Example
      // 1234567894: 1*2+2*4+3*10+4*3+5*5+6*9+7*4+8*6+9*8 = 279, and 279 mod 11 = 4, so the last
      // digit must be 4.
      if (inn.Length == 10)
      {
        // Without this check an all-zero number would pass, because a zero sum gives control digit
        // 0.
        if (inn.Equals(new string('0', 10)))
          return false;
        int controlSum10 = 0;
        controlSum10 += int.Parse(inn[0].ToString())*2;
        controlSum10 += int.Parse(inn[1].ToString())*4;
        controlSum10 += int.Parse(inn[2].ToString())*10;
        controlSum10 += int.Parse(inn[3].ToString())*3;
        controlSum10 += int.Parse(inn[4].ToString())*5;
        controlSum10 += int.Parse(inn[5].ToString())*9;
        controlSum10 += int.Parse(inn[6].ToString())*4;
        controlSum10 += int.Parse(inn[7].ToString())*6;
        controlSum10 += int.Parse(inn[8].ToString())*8;
        controlSum10 = controlSum10%11%10;
        return controlSum10 == int.Parse(inn[9].ToString());
      }
      else if (inn.Length == 12)
      {
        if (inn.Equals(new string('0', 12)))
          return false;
        // Twelve digits carry two control digits. The first comes from digits 0-9 with one set of
        // weights. The second comes from digits 0-9 with another set, plus the first control digit
        // computed here, with weight 8.
        int controlSum11 = 0;
        int controlSum12 = 0;
        controlSum11 += int.Parse(inn[0].ToString())*7;
        controlSum11 += int.Parse(inn[1].ToString())*2;
        controlSum11 += int.Parse(inn[2].ToString())*4;
        controlSum11 += int.Parse(inn[3].ToString())*10;
        controlSum11 += int.Parse(inn[4].ToString())*3;
        controlSum11 += int.Parse(inn[5].ToString())*5;
        controlSum11 += int.Parse(inn[6].ToString())*9;
        controlSum11 += int.Parse(inn[7].ToString())*4;
        controlSum11 += int.Parse(inn[8].ToString())*6;
        controlSum11 += int.Parse(inn[9].ToString())*8;
        controlSum11 = controlSum11%11%10;
        controlSum12 += int.Parse(inn[0].ToString())*3;
        controlSum12 += int.Parse(inn[1].ToString())*7;
        controlSum12 += int.Parse(inn[2].ToString())*2;
        controlSum12 += int.Parse(inn[3].ToString())*4;
        controlSum12 += int.Parse(inn[4].ToString())*10;
        controlSum12 += int.Parse(inn[5].ToString())*3;
        controlSum12 += int.Parse(inn[6].ToString())*5;
        controlSum12 += int.Parse(inn[7].ToString())*9;
        controlSum12 += int.Parse(inn[8].ToString())*4;
        controlSum12 += int.Parse(inn[9].ToString())*6;
        // The computed first control digit is used instead of inn[10]. The return requires the two
        // to be equal, so a wrong eleventh digit fails either way.
        controlSum12 += controlSum11*8;
        controlSum12 = controlSum12%11%10;
        return controlSum11 == int.Parse(inn[10].ToString()) && controlSum12 == int.Parse(inn[11].ToString());
      }
      // Any other length, including an empty string, is rejected without parsing.
      return false;
    }

    /// <summary>
    /// Выполняет проверку контрольной суммы ОГРН.
    /// </summary>
    /// <param name="ogrn">ОГРН организации или ОГРНИП индивидуального предпринимателя.</param>
    /// <returns>true, если контрольная сумма ОГРН корректна, в противном случае - false.</returns>
    public static bool IsOgrnChecksumValid(string ogrn)
    {
      if (ogrn.Length == 13)
      {
        if (ogrn.Equals(new string('0', 13)))
          return false;
        // The first twelve digits, taken as one number, mod 11 and then mod 10, must equal the
        // thirteenth. Example 0000000000231: 23 mod 11 = 1, which matches the last digit 1.
        long controlSum13 = long.Parse(ogrn.Substring(0, 12))%11%10;
        return controlSum13 == int.Parse(ogrn[12].ToString());
      }
      if (ogrn.Length == 15)
      {
        if (ogrn.Equals(new string('0', 15)))
          return false;
        // The fifteen-digit form uses mod 13 over the first fourteen digits, which always fit in a
        // long.
        long controlSum15 = long.Parse(ogrn.Substring(0, 14))%13%10;
        return controlSum15 == int.Parse(ogrn[14].ToString());
      }
      return false;
    }
  }
}
