/*
 * Carries the state of one import run to tasks and steps: store id, group, module, task name,
 * current and next set numbers, and a language. The language can be switched and later restored to
 * the value given at construction, as MultiLanguagePipelineImportTask does around each language
 * pass. Both set numbers are 0 until SetCurrentSet or SetNextSet is called.
 */
using System;

namespace Prinerio.Storefront.Connector
{
    using Prinerio.Storefront.Connector.Settings;

    public class ImportContext
    {
        /// <summary>
        /// Kept apart from Language so that ResetLanguage restores the constructor value however
        /// many times ChangeLanguage has run.
        /// </summary>
        private readonly string _originalLanguage;

        public ImportContext(string language, string storeId, string group, string module)
        {
            if (language == null)
            {
                throw new ArgumentNullException(nameof(language));
            }

            _originalLanguage = language;

            this.Group = group;
            this.StoreId = storeId;
            this.Language = language;
            this.Module = module;
        }

        public string StoreId { get; private set; }

        public string TaskName { get; set; }

        public string Group { get; private set; }

        public int CurrentSet { get; private set; }

        public int NextSet { get; private set; }

        public string Language { get; private set; }

        public string Module { get; private set; }

        public void ChangeLanguage(string language)
        {
            if (language == null)
            {
                throw new ArgumentNullException(nameof(language));
            }

            Language = language;
        }

        public void SetCurrentSet(int currentSet)
        {
            CurrentSet = currentSet;
        }

        public void ResetLanguage()
        {
            Language = _originalLanguage;
        }

        public void SetNextSet(int nextSet)
        {
            NextSet = nextSet;
        }
    }
}
