-- Replacement server: the sample data every job of the client runs against.
-- carol must change her password at her next login; bob works in German.
INSERT INTO Users (UserName, PasswordHash, EmployeeID, LanguageName, TimezoneID, SchedulingServiceCenterID, RentalServiceCenterID, ServiceShopID, Email, MustChangePassword) VALUES
    ('alice', 'pbkdf2-sha256$100000$bGFudmVyaXgtYWxpY2UtMQ==$NFq6zbfOf/k8hf1se60xPhpr5dclRi2zwM0KUMOYHsU=', 1, 'English', 35, 10, 20, 30, 'alice@example.com', 0),
    ('bob', 'pbkdf2-sha256$100000$bGFudmVyaXgtYm9iLTAwMQ==$u8/9A7qZxOofMfAeBsmRBqyBYNk2sB1PFa68klV64PU=', 2, 'Deutsch', 36, 11, 21, 31, 'bob@example.com', 0),
    ('carol', 'pbkdf2-sha256$100000$bGFudmVyaXgtY2Fyb2wtMQ==$d6VwlXnFZYt5PmVT5xVmDUiWT45TNo6oP2AesvJJUTg=', 3, 'English', 35, 10, 20, 30, 'carol@example.com', 1);
INSERT INTO Settings (Key, Value) VALUES
    ('DefaultWarehouse', 'Main'),
    ('ScanPrefix', 'SC-');
INSERT INTO Cities (ID, Name) VALUES (1, 'Berlin'), (2, 'Hamburg'), (3, 'Munich');
INSERT INTO Customers (ID, Name, CityID, Phone, CreditLimit, Active, CustomerSince, Notes) VALUES
    (1, 'Acme Ltd', 1, '+49 30 1234', 5000, 1, '2019-04-01T00:00:00', 'Pays on time'),
    (2, 'Globex GmbH', 2, '+49 40 5678', 2500.75, 1, '2021-09-15T00:00:00', NULL),
    (3, 'Initech AG', 3, '+49 89 9012', 0, 0, '2017-01-20T00:00:00', 'On hold');
-- Its file is copied from Data/edocs into the data folder on the first start; uploads are kept there too.
INSERT INTO EDocuments (ID, Category, FileName, Path, UserName, Uploaded) VALUES
    (1, 'Customer:1', 'Acme-terms.txt', 'edocs/Acme-terms.txt', 'alice', '2026-01-05T09:00:00.0000000Z');
INSERT INTO Orders (ID, CustomerID, OrderNo, Qty, Status, Region, DeliveryTime) VALUES
    (41, 1, 'SO-0041', 3, 'Open', 'North', '1900-01-01T09:30:00'),
    (42, 1, 'SO-0042', 10, 'Shipped', 'North', '1900-01-01T14:00:00'),
    (43, 2, 'SO-0043', 5, 'Open', 'South', '1900-01-01T11:15:00'),
    (44, 1, 'SO-0044', 1, 'Open', 'South', NULL);
INSERT INTO Folders (ID, ParentID, Name) VALUES
    (1, NULL, 'Documents'), (2, 1, 'Contracts'), (3, 1, 'Invoices'), (4, NULL, 'Pictures'), (5, 2, '2025');
INSERT INTO Push_Notification_Destinations (UserName, Title, Body) VALUES
    ('alice', 'Welcome', 'Your account is ready');
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 25)
INSERT INTO Scans (Code, Scanned) SELECT printf('SC-%04d', i), datetime('2026-01-01', '+' || i || ' minutes') FROM n;
