/*
 * Reads the header row of an uploaded Excel file and pairs each heading with a mapped value from
 * the ETL import configuration. HandleAsync validates the command, loads the configuration, then
 * calls GetColumnNames, which fetches the file's metadata and stream with a tenant-admin token,
 * checks the extension, and passes the stream to TransformExcel to collect first-row headings from
 * each sheet. Errors from that path come back as an error string rather than an exception, and
 * HandleAsync returns them as an external error. Otherwise each heading is looked up as-is, then
 * with an "Extra::" prefix, and headings with no entry are kept with a null value.
 */
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using NPOI.SS.UserModel;
using Dalsalix.Arc.Entities.ArcETL;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.HelperServices;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;
using Dalsalix.Blocks.Business.Signature.Services.Validator;
using DalsalixBlocks.Genesis.Framework.Infrastructure;
using Newtonsoft.Json;


namespace Services.CommandHandlers;

public class GetColumnsWithMappedPropertiesCommandHandler : ICommandHandler<GetColumnsWithMappedPropertiesCommand, GetColumnsWithMappedPropertiesResponse>
{
    private readonly ILogger<GetColumnsWithMappedPropertiesCommandHandler> _logger;
    private readonly IRequestRepository _repo;
    private readonly ISecurityContextProvider _securityContextProvider;
    private readonly AccessTokenProvider _tokenProvider;
    private readonly StorageHelper _storageHelperService;
    private readonly GetColumnsWithMappedPropertiesValidator _validator;

    public GetColumnsWithMappedPropertiesCommandHandler(ILogger<GetColumnsWithMappedPropertiesCommandHandler> logger, IRequestRepository repo, ISecurityContextProvider securityContextProvider, AccessTokenProvider tokenProvider, StorageHelper storageHelperService, GetColumnsWithMappedPropertiesValidator validator)
    {
        _logger = logger;
        _repo = repo;
        _securityContextProvider = securityContextProvider;
        _tokenProvider = tokenProvider;
        _storageHelperService = storageHelperService;
        _validator = validator;
    }

    public GetColumnsWithMappedPropertiesResponse Handle(GetColumnsWithMappedPropertiesCommand command)
    {
        // Only the asynchronous path is implemented, so callers must use HandleAsync.
        throw new NotSupportedException();
    }

    public async Task<GetColumnsWithMappedPropertiesResponse> HandleAsync(GetColumnsWithMappedPropertiesCommand command)
    {
        _logger.LogInformation("{DeclaringTypeFullName} - {CurrentMethodName} - Time {DateTimeNow} -For Command - {Command}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, DateTime.Now, JsonConvert.SerializeObject(command));
        

        var validationResult = _validator.Validate(command);
        if (!validationResult.IsValid)
        {
            // Validation failures return early, before the configuration or the file is read.
            return new GetColumnsWithMappedPropertiesResponse
            {
                Errors = validationResult
            };
        }
        _logger.LogInformation("Validated - {validationResult}", JsonConvert.SerializeObject(validationResult));

        #region ARC ETL
        ArcEtlConfiguration? configs = await _repo.GetEtlConfiguration();
        if (configs == null)
        {
            // A missing configuration gives a response with neither errors nor properties set.
            return new GetColumnsWithMappedPropertiesResponse();
        }

        // The column list is null only when an error string is also returned, so the mapping loop
        // below never sees a null list.
        var (columnNames, systemError) = await GetColumnNames(command);

        var securityContext = _securityContextProvider.GetSecurityContext();
        var tenantId = securityContext.TenantId;
        var orgId = securityContext.OrganizationId;

        if (!string.IsNullOrEmpty(systemError))
        {
            _logger.LogError("{Error}, Tenant : {TenantId} - Organization : {OrganizationId}", systemError, tenantId, orgId);
            return new GetColumnsWithMappedPropertiesResponse
            {
                ExternalError = systemError
            };
        }

        Dictionary<string, string> propertiesToColumnMap = configs.ImportConfig.PropertiesToColumnMap;
        Dictionary<string, string> mappedProperties = new();
        foreach (var columnName in columnNames)
        {
            if (!string.IsNullOrEmpty(columnName))
            {
                // The heading itself is the lookup key. For example, with the map
                // {"Amount":"Total"}, the heading "Amount" yields "Amount" -> "Total".
                if (propertiesToColumnMap.GetValueOrDefault(columnName) != null)
                {
                    mappedProperties.TryAdd(columnName, propertiesToColumnMap.GetValueOrDefault(columnName)!.ToString());
                }
                else if (propertiesToColumnMap.GetValueOrDefault("Extra::" + columnName) != null)
                {
                    mappedProperties.TryAdd("Extra::" + columnName, propertiesToColumnMap.GetValueOrDefault("Extra::" + columnName)!.ToString());
                }
                else
                {
                    // If the same heading appears twice, including across different sheets, the
                    // first entry is kept.
                    mappedProperties.TryAdd("Extra::" + columnName, null);
                }
            }
        }

        return new GetColumnsWithMappedPropertiesResponse
        {
            Properties = mappedProperties
        };
        #endregion
    }

    private async Task<(List<string>? columns, string? error)> GetColumnNames(GetColumnsWithMappedPropertiesCommand command)
    {
        var securityContext = _securityContextProvider.GetSecurityContext();
        // The same token authorises both the metadata lookup and the stream download below.
        var token = await _tokenProvider.CreateForTenantAdminAsync(securityContext.TenantId);
        StorageHelper.FileData[]? files = await _storageHelperService.GetFileInfosAsync(new string[] { command.FileId }, token);

        if (files == null || files.Length == 0)
        {
            return (null, $"No file info found for file id {command.FileId}");
        }

        // Only one id is requested, so only the first entry is used.
        var file = files.First();
        var fileStream = await _storageHelperService.GetFileStream(file, token);

        if (fileStream == Stream.Null || fileStream.Length == 0)
        { 
            return (null, $"No file content found for file id {command.FileId}");
        }

        string attachmentName = file.Name;

        // A name ending in a dot, such as "report.", leaves an empty last part and is rejected
        // here.
        if (string.IsNullOrEmpty(attachmentName.Split(".").LastOrDefault()))
        {
            return (null, $"No file type found in metadata for file id {command.FileId}");
        }

        List<string>? textColumnNames = new List<string>();
        string[] fileNameParts = attachmentName.Split(".");

        // A name with no dot, such as "report", splits into one part and is rejected here.
        if (fileNameParts.Length < 2)
        {
            return (null, $"Invalid file found for file id {command.FileId}");
        }

        string trimmedFileType = fileNameParts.LastOrDefault()!;

        // The match is case-sensitive, so "XLSX" falls through to the unsupported branch.
        switch (trimmedFileType)
        {
            case "xls":
                textColumnNames = TransformExcel(fileStream);
                break;
            case "xlsx":
                textColumnNames = TransformExcel(fileStream);
                break;
            default:
                return (null, $"Provided file type '{trimmedFileType}' not supported!");
        }

        if (textColumnNames == null || textColumnNames.Count == 0)
        {
            // An empty heading list still counts as a failure, because the caller stops on any
            // non-empty error string.
            return (textColumnNames, $"No column name found for file id {command.FileId}");
        }

        return (textColumnNames, null)!;
    }
    private static List<string> TransformExcel(Stream stream)
    {
        // Both extensions share this path, because WorkbookFactory detects the workbook format
        // from the stream content.
        IWorkbook workbook = WorkbookFactory.Create(stream);

        var sheetsToBeIgnored = "instructions";
        List<string> columns = new();

        for (int i = 0; i < workbook.NumberOfSheets; i++)
        {
            ISheet sheet = workbook.GetSheetAt(i);

            // The sheet name is compared in lower case, so "Instructions" and "INSTRUCTIONS" are
            // also skipped.
            if (sheet.SheetName.ToLower().Equals(sheetsToBeIgnored))
                continue;
            IRow headlineRow = sheet.GetRow(0);
            // Sheets with no first row contribute no headings.
            if (headlineRow == null)
                continue;

            // LastCellNum is one past the last cell index, so j covers every cell position in the
            // row.
            for (int j = 0; j < headlineRow.LastCellNum; j++)
            {
                // Missing cells return null from GetCell and are skipped, as are cells holding
                // only whitespace.
                if (!string.IsNullOrEmpty(headlineRow.GetCell(j)?.ToString()?.Trim()))
                {
                    columns.Add($"{headlineRow.GetCell(j)}".Trim());
                }
            }
        }

        // Headings from all sheets are concatenated in sheet order, so duplicates across sheets
        // can appear.
        return columns;
    }


}
