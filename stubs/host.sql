-- Stands in for the SQL Server databases of a CONTPAQi application server: the directory, the databases of the
-- listed company empresa1 (empresa2's are gone), of empresa3 that no row lists, and the catalogues.
CREATE DATABASE DB_Directory;
CREATE DATABASE document_empresa1_metadata;
CREATE DATABASE other_empresa1_metadata;
CREATE DATABASE document_empresa3_metadata;
CREATE DATABASE ADD_Catalogos;
GO
USE DB_Directory;
CREATE TABLE DatabaseDirectory (DB_DocumentsMetadata VARCHAR(128), DB_OthersMetadata VARCHAR(128));
INSERT INTO DatabaseDirectory VALUES ('document_empresa1_metadata', 'other_empresa1_metadata');
INSERT INTO DatabaseDirectory VALUES ('document_empresa2_metadata', 'other_empresa2_metadata');
USE ADD_Catalogos;
CREATE TABLE c_ClaveProdServ (c_ClaveProdServ VARCHAR(8) NOT NULL, Descripcion VARCHAR(400) NOT NULL);
INSERT INTO c_ClaveProdServ VALUES ('01010101', 'No existe en el catálogo');
USE document_empresa1_metadata;
GO
CREATE PROCEDURE spGetDocumentStatus @GuidDocument VARCHAR(50) AS SELECT @GuidDocument
GO
USE document_empresa3_metadata;
GO
CREATE PROCEDURE spGetDocumentStatus @GuidDocument VARCHAR(50) AS SELECT @GuidDocument
