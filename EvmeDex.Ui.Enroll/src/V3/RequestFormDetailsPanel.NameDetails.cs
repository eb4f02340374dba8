/*
 * Turns the subject name of a request form into an ordered list of caption–value pairs, one pair
 * per name attribute; callers get the pairs in the order of the array below.
 */
namespace EvmeDex.Ui.Enroll.V3
{
    using System.Collections.Generic;

    using EvmeDex.Enroll.Client;

    internal partial class RequestFormDetailsPanel
    {
        /// <summary>
        /// Пары "подпись — значение" имени субъекта формы запроса; для отсутствующего атрибута
        /// значение равно null.
        /// </summary>
        private static IList<KeyValuePair<string, string>> GetNameDetails(ImmutableRequestForm requestForm)
        {
            // The name is read once; if SubjectName were null, the first property access below
            // would throw NullReferenceException.
            var name = requestForm.SubjectName;

            // Always thirteen pairs: an absent attribute keeps its caption with a null value and
            // is not dropped. Each caption already ends with a colon. The array is fixed-size, so
            // Add or Remove through IList throws NotSupportedException.
            return new[]
            {
                new KeyValuePair<string, string>("Общее имя:", name.CommonName),
                new KeyValuePair<string, string>("Фамилия, имя, отчество:", name.Fio),
                new KeyValuePair<string, string>("ИНН:", name.Inn),
                new KeyValuePair<string, string>("Должность:", name.Title),
                new KeyValuePair<string, string>("Организация:", name.Organization),
                new KeyValuePair<string, string>("Подразделение:", name.OrganizationalUnit),
                new KeyValuePair<string, string>("Адрес организации:", name.PostalAddress),
                new KeyValuePair<string, string>("Адрес электронной почты:", name.Email),
                new KeyValuePair<string, string>("Город:", name.Locality),
                new KeyValuePair<string, string>("Регион:", name.State),
                new KeyValuePair<string, string>("Страна:", name.Country),
                new KeyValuePair<string, string>("Реестровый номер в ФСС РФ:", name.FssInsurantRegNumber),
                new KeyValuePair<string, string>("Код подразделения ФСС РФ:", name.FssSubdivisionCode)
            };
        }
    }
}
