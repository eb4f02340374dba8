namespace EvmeDex.Ui.Enroll
{
    using System;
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

            // Названия регионов берутся из ресурсов, по одному на строку.
            using (StringReader reader = new StringReader(TextResources.Regions))
            {
                String region;

                while ((region = reader.ReadLine()) != null)
                    Items.Add(region);
            }
        }
    }
}
