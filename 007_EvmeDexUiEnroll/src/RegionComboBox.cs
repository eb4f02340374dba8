namespace EvmeDex.Ui.Enroll
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Forms;

    using EvmeDex.Ui.Resources;

    /// <summary>
    /// Выпадающий список регионов; допускает и ввод названия, которого нет в списке.
    /// </summary>
    [DesignerCategory("NotDesignable")]
    internal class RegionComboBox : ComboBox
    {
        public RegionComboBox()
        {
            // Стиль DropDown позволяет ввести произвольный текст.
            DropDownStyle = ComboBoxStyle.DropDown;
            MaxDropDownItems = 20;
            Anchor = AnchorStyles.Left | AnchorStyles.Right;
            Margin = new Padding(0, 2, 0, 2);

            AddRegions(Items);
        }

        /// <summary>
        /// Добавляет в список названия регионов из ресурсов, по одному на строку.
        /// </summary>
        internal static void AddRegions(IList items)
        {
            using (StringReader reader = new StringReader(TextResources.Regions))
            {
                String region;

                while ((region = reader.ReadLine()) != null)
                    items.Add(region);
            }
        }
    }
}
