using System;
using System.Configuration;
using System.IO;
using log4net;

namespace EvmeDex.Configuration
{
    /// <summary>
    /// Менеджер конфигурационного файла, все методы которого предполагают, что меняются настройки только для текущего пользователя.
    /// </summary>
    public abstract class ConfigManager<TConfigSection> where TConfigSection : ConfigurationSection, new()
    {
        /// <param name="projectName"> Имя определяет название раздела конфигурационного файла, в котором хранятся настройки.
        ///                            Рекомендуется называть этот раздел по имени проекта. </param>
        protected ConfigManager(string projectName)
        {
            // The name is used both as the section name and in the file path, so it must be
            // non-empty.
            if (string.IsNullOrEmpty(projectName)) throw new ArgumentException(@"Имя раздела конфигурационного файла не может быть пустым.", "projectName");
            projectName_ = projectName;
            var localApplicationDataDirPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Папки с пользовательскими конфигурационными файлами у клиентских приложений выбраны в едином стиле с конфигурационными файлами.
            var configDirectoryPath = Path.Combine(localApplicationDataDirPath, string.Format(@"TelnoVik\{0}", projectName_));
            // The file is named "<project>.config.user" and sits under the per-user local
            // application data folder.
            userConfigFilePath_ = Path.Combine(configDirectoryPath, string.Format("{0}.config.user", projectName_));
            // All three levels point at one file, so every read and write goes to that single
            // per-user file.
            configFileMap_ = new ExeConfigurationFileMap
                             {
                                 ExeConfigFilename = userConfigFilePath_,
                                 LocalUserConfigFilename = userConfigFilePath_,
                                 RoamingUserConfigFilename = userConfigFilePath_
                             };

            Log.InfoFormat("Менеджер настроек будет использовать раздел конфигурационного файла с именем {0}.", projectName_);
            Log.InfoFormat("Пользовательский конфигурационный файл расположен по адресу {0}.", userConfigFilePath_);

            // Loads the configuration in the constructor, so a broken file throws
            // InvalidOperationException at construction.
            ReloadConfiguration();
        }

        private void ReloadConfiguration()
        {
            try
            {
                // Если файл не существует, то создастся новый с пустым ConfigurationSectionCollection.
                config_ = ConfigurationManager.OpenMappedExeConfiguration(configFileMap_, ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (Exception error)
            {
                var message = string.Format("Не удалось загрузить конфигурационный файл {0}.", userConfigFilePath_);
                throw new InvalidOperationException(message, error);
            }
        }

        [NotNull]
        protected TConfigSection GetConfigSection()
        {
            // A missing section is created in memory. It is written to disk only on the next save.
            var configSection = config_.GetSection(projectName_) ?? CreateConfigSection();
            return (TConfigSection)configSection;
        }

        private TConfigSection CreateConfigSection()
        {
            var newSectionType = typeof(TConfigSection);
            var result = new TConfigSection();
            // An assembly-qualified type name is needed so the section can be deserialised when
            // the file is read back.
            result.SectionInformation.Type = string.Format("{0}, {1}", newSectionType.FullName, newSectionType.Assembly.GetName().Name);
            // MachineToLocalUser lets this section be defined in the per-user file.
            result.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
            config_.Sections.Add(projectName_, result);
            Log.DebugFormat("В конфигурационном файле создан раздел с именем {0}.", projectName_);
            return result;
        }

        /// <param name="currentSettingsSource"> Подсекция конфигурационного файла содержащая настройки. </param>
        /// <param name="newSettings"> Настройки, которые нужно сохранить. </param>
        protected void UpdateConfigSubSection<TSettings>([NotNull] ISettingsProvider<TSettings> currentSettingsSource, TSettings newSettings)
            where TSettings : struct, IEquatable<TSettings>
        {
            // Unchanged settings skip both the disk write and the reload.
            if (currentSettingsSource.GetSettings().Equals(newSettings)) return;
            currentSettingsSource.UpdateSettings(newSettings);
            SaveConfiguration();
            // Reloading after the save means that sections fetched earlier are stale objects, so
            // callers should fetch the section again.
            ReloadConfiguration();
        }

        private void SaveConfiguration()
        {
            try
            {
                // Перезаписывает все секции конфигурационного файла: при сохранении только измененных секций Mono теряет секции, сохраненные ранее.
                config_.Save(ConfigurationSaveMode.Full, false);
                Log.Debug("Изменения в конфигурационном файле сохранены.");
            }
            catch (Exception error)
            {
                var message = string.Format("Не удалось сохранить изменения в конфигурационный файл {0}.", config_.FilePath);
                throw new InvalidOperationException(message, error);
            }
        }

        // Название секции конфигурационного файла, где хранится конфигурация этого проекта. Не должно содержать пробелов, знаков табуляции и т.д. Best practice - имя проекта.
        private readonly string projectName_;
        private readonly string userConfigFilePath_;
        [NotNull] private readonly ExeConfigurationFileMap configFileMap_;
        [NotNull] private System.Configuration.Configuration config_;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigManager<>));
    }
}
