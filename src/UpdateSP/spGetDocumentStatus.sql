CREATE PROCEDURE spGetDocumentStatus
    @GuidDocument VARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT GuidDocument, DocumentStatus
    FROM DocumentMetadata
    WHERE GuidDocument = @GuidDocument;
END
