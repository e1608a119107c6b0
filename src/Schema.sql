-- The module's tables. Settings holds each settings object as JSON: Kind 'portal' (ModuleID -1), 'news', 'widget'
-- or 'gallery' (ModuleID -1 for the portal's default).
CREATE TABLE Settings (PortalID INTEGER NOT NULL, ModuleID INTEGER NOT NULL, Kind VARCHAR(20) NOT NULL, Json TEXT NOT NULL, PRIMARY KEY (PortalID, ModuleID, Kind));
CREATE TABLE Categories (CategoryID INTEGER PRIMARY KEY, PortalID INTEGER NOT NULL, ParentCategoryID INTEGER, Name VARCHAR(200) NOT NULL);
CREATE TABLE ModuleCategories (ModuleID INTEGER NOT NULL, CategoryID INTEGER NOT NULL, PRIMARY KEY (ModuleID, CategoryID));
CREATE TABLE Articles (ArticleID INTEGER PRIMARY KEY, PortalID INTEGER NOT NULL, ModuleID INTEGER NOT NULL, IsEvent INTEGER NOT NULL, Title VARCHAR(400) NOT NULL, Summary TEXT, PublishDate VARCHAR(19) NOT NULL);
CREATE TABLE ArticleCategories (ArticleID INTEGER NOT NULL, CategoryID INTEGER NOT NULL, PRIMARY KEY (ArticleID, CategoryID));
CREATE TABLE EventLog (LogID INTEGER PRIMARY KEY, LogDate VARCHAR(19) NOT NULL, Operation VARCHAR(200), UserID INTEGER, PortalID INTEGER, Message TEXT);
