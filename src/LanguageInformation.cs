/*
 * Holds a non-empty collection of languages and treats its first entry as the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector
{
	public class LanguageInformation : ILanguageInformation
	{
		private readonly IReadOnlyCollection<string> _languages;

		public LanguageInformation(IReadOnlyCollection<string> languages)
		{
			if (languages == null)
			{
				throw new ArgumentNullException("languages");
			}

			if (!languages.Any())
			{
				throw new ArgumentException("At least one language must be provided.", "languages");
			}

			_languages = languages;
		}

		public IReadOnlyCollection<string> Languages
		{
			get { return _languages; }
		}

		public string DefaultLanguage
		{
			// The constructor rejects empty input, so First cannot fail here. For ["en", "sv"] the
			// default is "en".
			get { return _languages.First(); }
		}
	}
}
