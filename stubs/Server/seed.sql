-- Seed of the office server stand-in's database (see shared/server.md): small, but enough for
-- every job of the handheld.
CREATE TABLE users (username TEXT PRIMARY KEY, password TEXT, slsno TEXT);
CREATE TABLE customer (customer TEXT PRIMARY KEY, name TEXT, active INTEGER);
CREATE TABLE reps (slsno TEXT PRIMARY KEY, slsnme TEXT);
CREATE TABLE menuprefs (param TEXT PRIMARY KEY, value TEXT);
CREATE TABLE products (product TEXT PRIMARY KEY, pltno TEXT, pltnme TEXT, descr TEXT, catprc REAL, upc TEXT, volume INTEGER,
  volqty1 REAL, volqty2 REAL, volqty3 REAL, volqty4 REAL, volqty5 REAL, volqty6 REAL,
  volprice1 REAL, volprice2 REAL, volprice3 REAL, volprice4 REAL, volprice5 REAL, volprice6 REAL);
CREATE TABLE sources (source TEXT PRIMARY KEY, sname TEXT);
CREATE TABLE inventory (trackid TEXT PRIMARY KEY, product TEXT, source TEXT, locseg TEXT, upc TEXT, plantdate TEXT, selldate TEXT, forsale REAL);
CREATE TABLE orders (orderno TEXT PRIMARY KEY, shipno TEXT, slsno TEXT, dteord TEXT, dtewtd TEXT, pono TEXT, logname TEXT, internaldate TEXT, totqty REAL);
CREATE TABLE ordtl1 (linenumber INTEGER, orderno TEXT, product TEXT, curqty REAL, prcchg REAL, priceorigin TEXT,
  trackno1 TEXT, trackno1qty REAL, trackno2 TEXT, trackno2qty REAL, trackno3 TEXT, trackno3qty REAL);
CREATE TABLE picklist (orderno TEXT, trackid TEXT, picked REAL);
CREATE TABLE seqfile (name TEXT PRIMARY KEY, lastkey INTEGER);

INSERT INTO users VALUES ('scanner','secret','110'), ('office','office',NULL);
INSERT INTO customer VALUES ('A1AZ','A1 Azaleas',1), ('GRNT','Green Thumb Garden Center',1), ('PLMT','Plant Mart',1),
  ('PTGO','Plants To Go',1), ('VGRU','Veggies R Us',1), ('OLDN','Old Nursery Supply',0);
INSERT INTO reps VALUES ('100','Sam Porter'), ('110','Dave Miller'), ('111','Olivia Grant'), ('212','Jerry Lane');
INSERT INTO menuprefs VALUES ('rptrunnerpath','c:/fenlalio/bin/ReportRunner.exe'), ('volumetype','1');
INSERT INTO products VALUES
  ('10001A1','1000','Azalea Hino Crimson','1 gal',5.00,'91000',1, 10,25,50,0,0,0, 4.50,4.00,3.50,0,0,0),
  ('10001A2','1000','Azalea Hino Crimson','3 gal',12.00,'91001',0, 0,0,0,0,0,0, 0,0,0,0,0,0),
  ('10011A1','1001','Boxwood Green Velvet','1 gal',6.50,'91002',1, 12,48,0,0,0,0, 6.00,5.25,0,0,0,0),
  ('10011A2','1001','Boxwood Green Velvet','5 gal',22.00,'91003',0, 0,0,0,0,0,0, 0,0,0,0,0,0),
  ('10032B2','1003','Camellia Yuletide','3 gal',18.75,'91004',0, 0,0,0,0,0,0, 0,0,0,0,0,0),
  ('12001A1','1200','Daylily Stella de Oro','1 gal',4.25,'91005',1, 24,100,0,0,0,0, 3.90,3.50,0,0,0,0),
  ('20001B1','2000','Eastern Redbud','15 gal',65.00,'91006',0, 0,0,0,0,0,0, 0,0,0,0,0,0),
  ('20011A1','2001','Gardenia August Beauty','3 gal',14.50,'91007',0, 0,0,0,0,0,0, 0,0,0,0,0,0),
  ('30012A1','3001','Holly Nellie Stevens','7 gal',39.00,'91008',0, 0,0,0,0,0,0, 0,0,0,0,0,0),
  ('30032B2','3003','Hydrangea Endless Summer','3 gal',19.95,'91009',1, 10,0,0,0,0,0, 18.50,0,0,0,0,0),
  ('40001A1','4000','Juniper Blue Rug','1 gal',5.75,'91010',0, 0,0,0,0,0,0, 0,0,0,0,0,0),
  ('40011A1','4001','Rose Knock Out Red','3 gal',16.00,'91011',1, 6,24,0,0,0,0, 15.00,14.00,0,0,0,0);
INSERT INTO sources VALUES ('F1','North Field'), ('G2','Greenhouse Two'), ('H3','Shade House'), ('Y4','Sales Yard');
INSERT INTO inventory VALUES
  ('T0001','10001A1','F1','R01','91000','2026-02-01','2026-05-01',120), ('T0002','10001A1','F1','R02','91000','2026-03-01','2026-06-01',80),
  ('T0003','10001A2','F1','R03','91001','2025-09-15','2026-04-15',40), ('T0004','10011A1','F1','R04','91002','2026-01-10','2026-05-10',200),
  ('T0005','10011A1','F1','R05','91002','2026-02-10','2026-06-10',150), ('T0006','10011A2','F1','R06','91003','2025-06-01','2026-04-01',25),
  ('T0007','10032B2','F1','R07','91004','2025-10-01','2026-03-01',60), ('T0008','12001A1','F1','R08','91005','2026-01-20','2026-04-20',300),
  ('T0009','12001A1','F1','R09','91005','2026-02-20','2026-05-20',240), ('T0010','20001B1','F1','R10','91006','2024-04-01','2026-04-01',12),
  ('T0011','20011A1','F1','R11','91007','2025-11-01','2026-05-01',90), ('T0012','30012A1','F1','R12','91008','2025-03-01','2026-03-01',18),
  ('T0013','30032B2','F1','R13','91009','2025-12-01','2026-05-15',75), ('T0014','30032B2','F1','R14','91009','2026-01-01','2026-06-15',75),
  ('T0015','40001A1','F1','R15','91010','2026-01-05','2026-04-05',110), ('T0016','40011A1','F1','R16','91011','2025-12-15','2026-04-15',64),
  ('T0017','40011A1','F1','R17','91011','2026-01-15','2026-05-15',64), ('T0018','10001A1','F1','R18','91000','2026-04-01','2026-08-01',100),
  ('T0019','10011A1','F1','R19','91002','2026-03-10','2026-07-10',100), ('T0020','12001A1','F1','R20','91005','2026-03-20','2026-06-20',180),
  ('T0021','40001A1','F1','R21','91010','2026-02-05','2026-05-05',95), ('T0022','20011A1','F1','R22','91007','2025-12-01','2026-06-01',45),
  ('T0101','10001A1','G2','B01','91000','2026-01-15','2026-04-15',60), ('T0102','12001A1','G2','B02','91005','2026-01-25','2026-04-25',90),
  ('T0103','40011A1','G2','B03','91011','2026-02-01','2026-05-01',30),
  ('T0201','10032B2','H3','S01','91004','2025-09-01','2026-02-01',20), ('T0202','20011A1','H3','S02','91007','2025-10-15','2026-03-15',35),
  ('T0301','20001B1','Y4','Y01','91006','2024-03-01','2026-03-01',8), ('T0302','30012A1','Y4','Y02','91008','2025-02-01','2026-02-01',10);
INSERT INTO orders VALUES
  ('5001','PTGO','110','2026-11-20','2026-12-20','PO-778',NULL,NULL,30),
  ('5002','PTGO','110','2026-11-21','2026-12-22','',NULL,NULL,12),
  ('5003','PLMT','100','2026-11-22','2026-12-28','PO-12','office','2026-11-30',5);
INSERT INTO ordtl1 VALUES
  (9001,'5001','10001A1',30,4.00,'v','T0001',20,'T0002',10,NULL,NULL),
  (9002,'5002','12001A1',12,4.25,'c','T0008',12,NULL,NULL,NULL,NULL),
  (9003,'5003','20001B1',5,65.00,'c','T0301',5,NULL,NULL,NULL,NULL);
INSERT INTO picklist VALUES ('5001','T0001',20), ('5001','T0002',10), ('5002','T0008',12), ('5003','T0301',5);
INSERT INTO seqfile VALUES ('orders',6000), ('ordtl1',10000);
