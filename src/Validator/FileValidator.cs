/*
 * Checks that a FileToBeSigned carries an ItemId and that the repository reports a file with that
 * id.
 */
using FluentValidation;
using Dalsalix.Blocks.Business.Signature.Services.Commands;
using Dalsalix.Blocks.Business.Signature.Services.Repositories;


namespace Dalsalix.Blocks.Business.Signature.Services.Validator;

public class FileValidator : AbstractValidator<FileToBeSigned>
{
    private readonly IArcBusinessRepository _repository;

    public FileValidator(IArcBusinessRepository repository)
    {
        _repository = repository;

        RuleFor(file => file.ItemId).NotNull().NotEmpty();

        // This existence check is a separate rule from the ItemId rule, so it still queries the
        // repository when ItemId is empty.
        RuleFor(file => file).NotNull().MustAsync(BeAnExistingFile).WithMessage("File does not exist");
    }

    private Task<bool> BeAnExistingFile(FileToBeSigned file, CancellationToken cancellationToken)
    {
        return _repository.FileExistsAsync(file.ItemId);
    }
}
