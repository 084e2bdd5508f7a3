/*
 * Builds one batch request asking a PDF generator microservice for an invoice PDF for each
 * marketplace consumption record in each invoice language, posts it with a bearer token, and
 * writes the outcome to a marketplace transaction log. Process stores the caller's security
 * context and the target organization in instance fields, and both the generation step and the log
 * writer read those fields, so Process must run first. Overlapping calls on one shared instance
 * would overwrite each other's context. Repository lookups feed the per-PDF metadata, and the
 * batch is then serialized into a single HTTP POST. The result is true only when the service
 * answers with a success status.
 */
using Dalsalix.Blocks.Business.Signature.Services.Commands.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.InputModels;
using Dalsalix.Blocks.Business.Signature.Services.DTO.Marketplace.PDFUtilities;
using Dalsalix.Blocks.Business.Signature.Services.Entities.Marketplace;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Microsoft.Extensions.Configuration;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcMarketplace;
using DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Iam;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using DalsalixBlocks.Genesis.Framework.Repositories.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dalsalix.Blocks.Business.Signature.Services.HelperServices.Marketplace;

public class MarketplaceInvoiceGeneratorService
{
    private readonly string _baseUrl;
    private readonly string _pdfGeneratorVersion;
    private readonly string _pdfGeneratorProfileId;
    private readonly IServiceClient _serviceClient;
    private readonly AccessTokenProvider _accessTokenProvider;
    private readonly string _pdfGeneratorTemplateId;
    /// <summary>
    /// Mutable per-call state, set in Process and read while building the request and the log
    /// entry.
    /// </summary>
    private SecurityContext _context;
    private readonly IMarketPlaceRepository _marketPlaceRepository;
    private readonly ISecurityContextProvider _securityContextProvider;
    private string _organizationId;

    public MarketplaceInvoiceGeneratorService(
        IConfiguration configuration,
        IServiceClient serviceClient,
        AccessTokenProvider accessTokenProvider,
        ISecurityContextProvider securityContextProvider,
        IMarketPlaceRepository marketPlaceRepository)
    {
        _serviceClient = serviceClient;
        _accessTokenProvider = accessTokenProvider;
        _marketPlaceRepository = marketPlaceRepository;
        // Settings are read once at construction; an absent key leaves the field null rather than
        // failing here.
        _baseUrl = configuration["Microservice_Base_Url"];
        _pdfGeneratorVersion = configuration["PDFGenerator_VERSION"];
        _pdfGeneratorProfileId = configuration.GetSection("MarketplaceInvoiceConfiguration:PdfGeneratorProfileId")
            .Value;
        _pdfGeneratorTemplateId = configuration.GetSection("MarketplaceInvoiceConfiguration:PdfGeneratorTemplateId")
            .Value;
        _securityContextProvider = securityContextProvider;
    }

    public async Task<bool> Process(GeneratePDFCommand command)
    {
        _context = _securityContextProvider.GetSecurityContext();
        // An organization id on the command takes precedence; a null or blank one falls back to
        // the caller's own organization.
        _organizationId = string.IsNullOrWhiteSpace(command.OrganizationId)
            ? _context.OrganizationId
            : command.OrganizationId;
        return await MarketplaceInvoiceGenerator(command);
    }

    private async Task<bool> MarketplaceInvoiceGenerator(GeneratePDFCommand command)
    {
        var marketplaceConsumptionDetails =
            await _marketPlaceRepository.GetMarketplaceConsumptionDetailsByIds(command.PlanIds);

        var companyInfo = await _marketPlaceRepository.GetCompanyInfoByOrgId(_organizationId);

        // The lookup dictionary is keyed by MarketplacePackageId, so two details that share a
        // package id make ToDictionary throw before any PDF is requested. The returned map is
        // later looked up by ItemId.
        var appNamesWithConsumption =
            await _marketPlaceRepository.GetAppNameWithCheckConsumption(marketplaceConsumptionDetails
                .ToDictionary(x => x.MarketplacePackageId, x => x.ItemId));

        // Each entry pairs a language code, used in output file ids and names, with a label
        // dictionary. Every label key read below must be present, or the indexer throws
        // KeyNotFoundException and no request is sent.
        var languageDictionary = await _marketPlaceRepository.GetInvoiceLanguages();

        // The fresh GUID identifies the whole batch; it gets no connection to the plan ids or the
        // organization.
        var batchGeneratePdf = new BatchGeneratePdf(Guid.NewGuid().ToString(),
            new List<PdfsFromHtmlUsingTemplateEngine>());

        // One PDF is queued per language and detail pair, so 2 languages and 3 details give 6
        // entries in a single batch.
        foreach (var language in languageDictionary)
        {
            foreach (var consumptionDetail in marketplaceConsumptionDetails)
            {
                // A missing item leaves packageName null, which becomes an empty package name
                // instead of an error.
                appNamesWithConsumption.TryGetValue(consumptionDetail.ItemId, out var packageName);
                var appName = packageName ?? string.Empty;
                // Output ids and names combine the item or invoice with the language. For item
                // "abc", invoice "INV7" and language "en", the id is "abc-en" and the file name is
                // "INV7-EN.pdf", so each language keeps its own file.
                batchGeneratePdf.CreateFromHtmlCommands.Add(new PdfsFromHtmlUsingTemplateEngine
                {
                    TemplateFileId = _pdfGeneratorTemplateId,
                    HtmlFileId = Guid.NewGuid().ToString(),
                    FooterHtmlFileId = null,
                    HeaderHtmlFileId = null,
                    DirectoryId = null,
                    OutputPdfFileId = consumptionDetail.ItemId + "-" + language.Key,
                    OutputPdfFileName = consumptionDetail.InvoiceNumber + "-" + language.Key.ToUpper() + ".pdf",
                    HeaderHeight = 0,
                    FooterHeight = 0,
                    FirstPageHeaderFileId = null,
                    FirstPageFooterFileId = null,
                    IsPageNumberEnabled = false,
                    IsTotalPageCountEnabled = true,
                    UseFormatting = false,
                    Engine = 2,
                    Profile = _pdfGeneratorProfileId,
                    HasHeader = false,
                    HasFooter = false,
                    MetaDataList = new List<MetaData>
                    {
                        new()
                        {
                            // The template receives its invoice fields through this one metadata
                            // entry, which holds a single value set.
                            Name = "metaInfo",
                            Values = new List<CustomValues>
                            {
                                new()
                                {
                                    // Dates use the "MMM dd, yyyy" pattern under the current
                                    // culture. Amounts are rounded to two places and prefixed with
                                    // the language's currency label. With Price 12.5, Tax 1.25 and
                                    // label "X", the fields are "X 12.50", "X 1.25" and "X 13.75".
                                    // The total rounds the raw sum, not the two rounded parts.
                                    // Payment method gets an upper-case first letter ("card"
                                    // becomes "Card"), while a blank value passes through
                                    // unchanged. Several labels are upper-cased for the template.
                                    InvoiceNo = consumptionDetail.InvoiceNumber,
                                    OrganizationName = companyInfo.Name,
                                    Email = companyInfo.Email,
                                    StartedOn = consumptionDetail.StartedOn.ToString("MMM dd, yyyy"),
                                    TransactionId = consumptionDetail.TransactionId,
                                    PlanName =
                                        $"{consumptionDetail.Name} {language.Value["PACKAGE"]} ({consumptionDetail.PackageTenor})",
                                    PackageName = appName,
                                    Duration = consumptionDetail.StartedOn.ToString("MMM dd, yyyy") + " - " +
                                               consumptionDetail.ExpiredOn.ToString("MMM dd, yyyy"),
                                    Price = language.Value["CURRENCY"] + " " +
                                            Math.Round(consumptionDetail.Price, 2).ToString("0.00"),
                                    TAX = language.Value["CURRENCY"] + " " +
                                          Math.Round(consumptionDetail.Tax, 2).ToString("0.00"),
                                    TotalPrice = language.Value["CURRENCY"] + " " +
                                                 Math.Round(consumptionDetail.Price + consumptionDetail.Tax, 2)
                                                     .ToString("0.00"),
                                    PaymentMethod = string.IsNullOrWhiteSpace(consumptionDetail?.PaymentMethod)
                                        ? consumptionDetail?.PaymentMethod
                                        : consumptionDetail.PaymentMethod.First().ToString().ToUpper() +
                                          consumptionDetail.PaymentMethod.Substring(1),
                                    CardNumber = consumptionDetail.CardNumber,
                                    CompanyName = language.Value["COMPANY_NAME"],
                                    CompanyPostbox = language.Value["POSTBOX_ADDRESS"],
                                    CompanyAddress = language.Value["COMPANY_ADDRESS"],
                                    InvoiceLabel = language.Value["INVOICE"],
                                    RoadNo = language.Value["ROAD_NO"],
                                    PaymentDateLabel = language.Value["PAYMENT_DATE"],
                                    TransactionIdLabel = language.Value["TRANSACTION_ID"],
                                    DescriptionLabel = language.Value["DESCRIPTION"].ToUpper(),
                                    ServicePeriodLabel = language.Value["SERVICE_PERIOD"].ToUpper(),
                                    TotalLabel = language.Value["TOTAL"].ToUpper(),
                                    SubtotalLabel = language.Value["SUBTOTAL"].ToUpper(),
                                    TaxPercentageLabel = language.Value["TAX_PERCENTAGE"].ToUpper(),
                                    TotalCapitalizeLabel = language.Value["TOTAL_CAPITALIZE"].ToUpper(),
                                    PaymentMethodLabel = language.Value["PAYMENT_METHOD"],
                                    CreditCardEndingInLabel = language.Value["CREDIT_CARD_ENDING_IN"]
                                }
                            }
                        }
                    }
                });
            }
        }

        // The endpoint path embeds the configured generator version, and the whole batch goes in
        // one JSON body.
        var pdfGeneratorRequestMessage = new HttpRequestMessage
        {
            RequestUri = new Uri(_baseUrl +
                                 $"/api/pdfgenerator2/{_pdfGeneratorVersion}/PdfGeneratorHost/Commands/CreatePdfsFromHtmlUsingTemplateEngine"),
            Method = HttpMethod.Post,
            Content = new StringContent(JsonSerializer.Serialize(batchGeneratePdf), Encoding.UTF8,
                "application/json")
        };


        // The caller's OAuth token from the stored context is exchanged through the token provider
        // for the bearer value this service call uses.
        pdfGeneratorRequestMessage.Headers.Authorization =
            new AuthenticationHeaderValue("bearer",
                await _accessTokenProvider.CreateFromAccessTokenAsync(_context.OauthBearerToken));

        var response = await _serviceClient.SendToHttpAsync(pdfGeneratorRequestMessage);


        // On a failure status the body is never read; the serialized response object is logged
        // instead, and false is returned without throwing.
        if (!response.IsSuccessStatusCode)
        {
            await InsertTransactionLog(command, JsonSerializer.Serialize(response), false);
            return false;
        }

        // On success the raw response body is stored as the log's response text.
        var responseContent = await response.Content.ReadAsStringAsync();
        await InsertTransactionLog(command, responseContent, true);
        return true;
    }


    /// <summary>
    /// Each call writes exactly one log row, always tagged FeatureTurnOn with local time. It relies
    /// on _context and _organizationId having been set by Process. The repository's returned string
    /// is passed back, but the generator ignores it.
    /// </summary>
    private async Task<string> InsertTransactionLog(GeneratePDFCommand command, string response, bool success)
    {
        var marketPlaceTransactionLog = new MarketPlaceTransactionLog
        {
            ItemId = Guid.NewGuid().ToString(),
            CreatedBy = _context.UserId,
            CreateDate = DateTime.Now,
            TransactionStep = TransactionStep.FeatureTurnOn,
            Command = JsonSerializer.Serialize(command),
            PaymentInitializeId = command.PaymentInitializeId,
            OrganizationId = _organizationId,
            Response = response,
            Success = success
        };

        return await _marketPlaceRepository.InsertMarketPlaceTransactionLog(marketPlaceTransactionLog);
    }
}
