/*
 * Plain mutable holder for the subject fields of a certificate request. No property is validated,
 * so null or empty values pass through exactly as they were set.
 */
namespace EvmeDex.Enroll.Interfaces {
  /// <summary>
  /// Контейнер с вводимыми данными, заполняемыми и отправляемыми на сервер.
  /// </summary>
  public class SubjectName {
    public string CommonName { get; set; }

    public string Fio { get; set; }

    public string Inn { get; set; }

    public string Title { get; set; }

    public string Organization { get; set; }

    public string OrganizationalUnit { get; set; }

    public string PostalAddress { get; set; }

    public string Email { get; set; }

    public string Locality { get; set; }

    public string State { get; set; }

    public string Country { get; set; }

    public string FssInsurantRegNumber { get; set; }

    public string FssSubdivisionCode { get; set; }
  }

}
