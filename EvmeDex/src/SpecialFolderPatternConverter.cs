using System;
using System.IO;
using log4net.Util;

namespace EvmeDex {
    /// <summary>
    /// Converter, позволяющий использовать в строке формата для логов специальные папки
    /// (например, <see cref="Environment.SpecialFolder.ApplicationData"/>).
    /// Синтаксис: %specialfolder{ApplicationData}.
    /// </summary>
    [UsedImplicitly]
    public class SpecialFolderPatternConverter : PatternConverter {
        protected override void Convert(TextWriter writer, object state) {
            // The option is parsed without case sensitivity, so %specialfolder{applicationdata}
            // also works; a missing or unknown name makes Enum.Parse throw.
            var specialFolder = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), Option, true);
            writer.Write(Environment.GetFolderPath(specialFolder));
        }
    }
}
