/*
 * Describes a request to render PDF output from HTML files with a template, on three levels.
 * PdfsFromHtmlUsingTemplateEngine names the input, header, footer and output files and sets the
 * page options. Its MetaDataList holds named MetaData entries, and each entry's Values holds
 * CustomValues records of flat strings. None of the lists is initialised, so each stays null until
 * it is assigned and must be checked before iteration.
 */
using System.Collections.Generic;

namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.PDFUtilities
{

    public class PdfsFromHtmlUsingTemplateEngine
    {
        public string TemplateFileId { get; set; }
        public string HtmlFileId { get; set; }
        public string FooterHtmlFileId { get; set; }
        public string HeaderHtmlFileId { get; set; }
        public string DirectoryId { get; set; }
        public string OutputPdfFileId { get; set; }
        public string OutputPdfFileName { get; set; }
        public double HeaderHeight { get; set; }
        public double FooterHeight { get; set; }
        public string FirstPageHeaderFileId { get; set; }
        public string FirstPageFooterFileId { get; set; }
        public bool IsPageNumberEnabled { get; set; }
        public bool IsTotalPageCountEnabled { get; set; }
        public bool UseFormatting { get; set; }
        public int Engine { get; set; }
        public string Profile { get; set; }
        /// <summary>
        /// HasHeader and HasFooter are separate from the header and footer file ids and heights,
        /// and nothing here ties them together, so each must be set to agree with the others.
        /// </summary>
        public bool HasHeader { get; set; }
        public bool HasFooter { get; set; }
        public List<MetaData> MetaDataList { get; set; }
    }
    public class MetaData
    {
        public string Name { get; set; }
        public List<CustomValues> Values { get; set; }
    }
    /// <summary>
    /// Every member is a string, including Price, TAX and TotalPrice, so amounts arrive here
    /// already formatted as text. The later members, most ending in Label, sit beside the values
    /// above them in the same record.
    /// </summary>
    public class CustomValues
    {
        public string InvoiceNo { get; set; }
        public string OrganizationName { get; set; }
        public string Email { get; set; }
        public string StartedOn { get; set; }
        public string TransactionId { get; set; }
        public string PlanName { get; set; }
        public string PackageName { get; set; }
        public string Duration { get; set; }
        public string Price { get; set; }
        public string TAX { get; set; }
        public string TotalPrice { get; set; }
        public string PaymentMethod { get; set; }
        public string CardNumber { get; set; }
        public string CompanyName { get; set; }
        public string CompanyPostbox { get; set; }
        public string CompanyAddress { get; set; }
        public string InvoiceLabel { get; set; }
        public string RoadNo { get; set; }
        public string PaymentDateLabel { get; set; }
        public string TransactionIdLabel { get; set; }
        public string DescriptionLabel { get; set; }
        public string ServicePeriodLabel { get; set; }
        public string TotalLabel { get; set; }
        public string SubtotalLabel { get; set; }
        public string TaxPercentageLabel { get; set; }
        public string TotalCapitalizeLabel { get; set; }
        public string PaymentMethodLabel { get; set; }
        public string CreditCardEndingInLabel { get; set; }
    }
}
