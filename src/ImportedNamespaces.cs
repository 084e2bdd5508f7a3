// Files of the service import these namespaces; no type of src/ is declared in them yet, so they
// are declared here to exist.
namespace Dalsalix.Blocks.Business.Signature.Services.Extensions { }
namespace Dalsalix.Blocks.Business.Signature.Services.Const { }
namespace Dalsalix.Blocks.Business.Signature.Services.Exceptions { }
namespace Dalsalix.Blocks.Business.Signature.Services.Helpers { }
namespace Dalsalix.Blocks.Business.Signature.Services.Models.ResponseModels { }
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.AppConfig { }
namespace Dalsalix.Blocks.Business.Signature.Services.Commands.AppFeature { }
namespace Dalsalix.Blocks.Business.Signature.Services.DTO.AppConfig { }
namespace Dalsalix.Blocks.Business.Signature.Services.DTO.Folder { }
namespace Dalsalix.Blocks.Business.Signature.Services.Entities.Integration { }
namespace Dalsalix.Blocks.Business.Signature.Services.Enums { }
namespace Dalsalix.Blocks.Business.Signature.Services.Query { }
namespace Blocks.Business.Signature.Services.Command.Signature { }
namespace Blocks.Business.Signature.Services.DataContext { }
namespace Blocks.Business.Signature.Services.Query.Signature { }
