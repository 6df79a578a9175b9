-- Learner store read and written by VUser, VDBUsers and VHelperUserData.
CREATE TABLE IF NOT EXISTS "User" (
    "Login" TEXT NOT NULL PRIMARY KEY,
    "Password" TEXT,
    "Salt" TEXT,
    "Token" TEXT,
    "Name_First" TEXT,
    "Name_Last" TEXT,
    "EMail" TEXT,
    "City" TEXT,
    "Country" TEXT,
    "Lang" TEXT,
    "Phone_1" TEXT,
    "Phone_2" TEXT,
    "Model" TEXT,
    "ID_Number" TEXT,
    "difficulty_level" TEXT
);
CREATE TABLE IF NOT EXISTS "Cohort" (
    "ID" TEXT NOT NULL PRIMARY KEY,
    "Name" TEXT
);
CREATE TABLE IF NOT EXISTS "Users_Cohorts" (
    "ID_Cohort" TEXT NOT NULL,
    "ID_Login" TEXT NOT NULL,
    "state_sync" TEXT,
    PRIMARY KEY ("ID_Cohort", "ID_Login")
);
CREATE TABLE IF NOT EXISTS "Course" (
    "ID" TEXT NOT NULL PRIMARY KEY,
    "Attempt_Max" INTEGER,
    "Mode" TEXT
);
CREATE TABLE IF NOT EXISTS "Users_Enrols" (
    "ID_Login" TEXT NOT NULL,
    "ID_Course" TEXT NOT NULL,
    "Attempt" INTEGER,
    "Start" INTEGER NOT NULL,
    "End" INTEGER,
    PRIMARY KEY ("ID_Login", "ID_Course", "Start")
);
