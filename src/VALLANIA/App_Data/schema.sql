CREATE TABLE User (FirstName TEXT NOT NULL, LastName TEXT NOT NULL, UserName TEXT PRIMARY KEY, EMail TEXT NOT NULL, Password TEXT NOT NULL, ProfilePicture TEXT);
CREATE TABLE Friend (UserName TEXT NOT NULL, friendName TEXT NOT NULL, PRIMARY KEY (UserName, friendName));
