// RequestRepository.cs imports these namespaces; no type of src/ is declared in them yet, so they
// are declared here to exist.
namespace Dalsalix.Blocks.Business.Signature.Services.Enums { }
namespace Dalsalix.Blocks.Business.Signature.Services.Query { }
namespace Blocks.Business.Signature.Services.Command.Signature { }
namespace Blocks.Business.Signature.Services.DataContext { }
namespace Blocks.Business.Signature.Services.Query.Signature { }
