INSERT INTO c_ClaveProdServ (c_ClaveProdServ, Descripcion)
SELECT '01010101', 'No existe en el catálogo'
WHERE NOT EXISTS (SELECT 1 FROM c_ClaveProdServ WHERE c_ClaveProdServ = '01010101');

INSERT INTO c_ClaveProdServ (c_ClaveProdServ, Descripcion)
SELECT '43211507', 'Computadores de escritorio'
WHERE NOT EXISTS (SELECT 1 FROM c_ClaveProdServ WHERE c_ClaveProdServ = '43211507');

INSERT INTO c_ClaveProdServ (c_ClaveProdServ, Descripcion)
SELECT '50202306', 'Refrescos'
WHERE NOT EXISTS (SELECT 1 FROM c_ClaveProdServ WHERE c_ClaveProdServ = '50202306');

INSERT INTO c_ClaveProdServ (c_ClaveProdServ, Descripcion)
SELECT '84111506', 'Servicios de facturación'
WHERE NOT EXISTS (SELECT 1 FROM c_ClaveProdServ WHERE c_ClaveProdServ = '84111506');
