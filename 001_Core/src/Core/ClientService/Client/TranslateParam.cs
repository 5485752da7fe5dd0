/*
 * Carries the settings for one translation request as settable properties. They cover the source
 * path and whether to detect its language, the target folder and output type for PDF or image
 * input, and the source and target languages. Further properties hold the bilingual type, engine
 * and domain, the run, secrecy and translate modes, page counts, term and tag options, strategies,
 * and translated-status filters. No defaults or checks are applied, so the lists and strings start
 * as null.
 */
using System;
using System.Collections.Generic;
using Core.Model;

namespace Core.ClientService.Client
{
    public class TranslateParam
    {
        public Guid MessageId { get; set; }

        public string SrcFullPath { get; set; }

        public bool IsDetectSrcLanguage { get; set; }

        public string TgtDir { get; set; }

        public TgtFileTypeForPdfOrImage TgtFileTypeForPdfOrImage { get; set; }

        public LanguageType SrcLanguageType { get; set; }

        public LanguageType TgtLanguageType { get; set; }

        public EBilingualType BilingualType { get; set; }

        public string EngineType { get; set; }
        
        public string Domain { get; set; }

        public RunMode RunMode { get; set; }

        public SecretLevel SecretLevel { get; set; }

        public TranslateMode TranslateMode { get; set; }

        /// <summary>
        /// Being nullable, this and PreviousPages can state "not given" apart from zero.
        /// </summary>
        public int? SplitPages { get; set; }

        public int? PreviousPages { get; set; }

        public bool IsEnabledTerm { get; set; }

        public TranslateType TranslateType { get; set; }

        public List<string> Strategies { get; set; }

        public bool IsPassthroughTag { get; set; }

        public bool IsFilterTranslate { get; set; }

        public bool IsLockPdfParagraph { get; set; }

        public bool IsClearSourceTranslatedContentsColor { get; set; }

        public bool IsStretchFullWidthSpace { get; set; }

        public List<string> TranslatedStatusFilterConditions { get; set; }
    }
}
