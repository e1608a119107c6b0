-- The example portal 0: news module 100 with articles and events, and one widget module for each case (README).
INSERT INTO Categories VALUES (1, 0, NULL, 'Sport'), (2, 0, 1, 'Football'), (3, 0, NULL, 'Local'), (4, 0, 1, 'Tennis');
INSERT INTO Articles VALUES
 (1, 0, 100, 0, 'Cup final', 'The final of the cup.', '2026-12-01 10:00:00'),
 (2, 0, 100, 0, 'Local derby', 'Two local clubs meet.', '2026-11-20 10:00:00'),
 (3, 0, 100, 0, 'City council', 'The council met.', '2026-11-10 10:00:00'),
 (4, 0, 100, 0, 'Tennis open', 'The open starts.', '2026-10-30 10:00:00'),
 (5, 0, 100, 0, 'Weather', 'Rain ahead.', '2026-10-01 10:00:00'),
 (6, 0, 100, 1, 'Market day', 'The market opens.', '2026-12-05 10:00:00'),
 (7, 0, 100, 1, 'Marathon', 'Runners wanted.', '2026-11-15 10:00:00'),
 (8, 0, 100, 1, 'Concert', 'Music in the park.', '2026-10-20 10:00:00'),
 (9, 0, 200, 0, 'Another module', 'Not in module 100.', '2026-12-10 10:00:00');
INSERT INTO ArticleCategories VALUES (1, 1), (1, 2), (1, 3), (2, 1), (2, 2), (2, 4), (3, 3), (4, 1), (4, 4), (6, 3), (7, 1);
INSERT INTO ModuleCategories VALUES (4, 1), (4, 2), (5, 1);
INSERT INTO Settings VALUES
 (0, -1, 'portal', '{"GoogleAPIKey":"example-key"}'),
 (0, 100, 'news', '{"EnableWebpImages":true}'),
 (0, 101, 'news', '{"CacheDuration":300}'),
 (0, 102, 'news', '{"ShowAuthorsProfile":true}'),
 (0, 16, 'gallery', '{"GalleryLightbox":"SelectedFancyMobilePretyDesktop"}');
CREATE TEMP TABLE Widgets (ModuleID INTEGER, Json TEXT);
INSERT INTO Widgets VALUES
 (1, '"FilterByArticles":true'),
 (2, '"FilterByEvents":true'),
 (3, '"FilterByArticles":true,"FilterByEvents":true'),
 (4, '"FilterByArticles":true,"FilterByEvents":true,"UseANDOperatorByCategory":true'),
 (5, '"FilterByArticles":true,"FilterByEvents":true,"UseANDOperatorByCategory":true,"AutoAddChildCategories":true'),
 (6, '"FilterByArticles":true,"Visibility":"OnlyForPortalHomePage"'),
 (7, '"FilterByArticles":true,"Visibility":"NotOnPortalHomePage"'),
 (8, '"FilterByArticles":true,"Imported":true'),
 (9, '"FilterByArticles":true,"OpenInModuleId":999'),
 (10, '"FilterByArticles":true,"HtmlTemplate":"Bare"'),
 (12, '"FilterByArticles":true,"IsPaginationEnabled":true,"ItemsPerPage":2'),
 (13, '"FilterByArticles":true,"IsPaginationEnabled":true,"ItemsPerPage":2,"MainNewsPaginationType":"ShowMore"'),
 (14, '"FilterByEvents":true,"IsPaginationEnabled":true,"ItemsPerPage":3'),
 (15, '"FilterByArticles":true,"IsPaginationEnabled":true,"ItemsPerPage":2,"OpenInModuleId":101'),
 (16, '"FilterByArticles":true,"OpenInModuleId":102,"HtmlTemplate":"Gallery.html","ThemeStyle":"Dark/Blue.css"');
-- Each widget's settings: its own values over the common ones (JSON takes the last of a repeated key).
INSERT INTO Settings SELECT 0, ModuleID, 'widget', '{"OpenInModuleId":100,"OpenInTabId":5,"TemplatesFolder":"Templates","HtmlTemplate":"List.html","ItemsPerPage":10,"CommonModuleParameters":{"NewsModuleId":100},' || Json || '}' FROM Widgets;
