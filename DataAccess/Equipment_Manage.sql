-- The tables of Equipment_Manage.db: the PC database (Data\Equipment_Manage.db) and the copy that
-- goes to the handheld and comes back from it.
CREATE TABLE Equipment(id integer primary key,eqNo text,eqName text,Depart text,status text);
CREATE TABLE Borrow(id integer primary key,EqNo text,Count integer,Booker text,BorrowDate datetime,Receive text,ReturnDate text,BorrowerAgency text,BorrowerDepartment text);
CREATE TABLE eqReturn(id integer primary key,eqNo text,booker text,count integer,receive text,date text);
CREATE TABLE Return(id integer primary key,eqNo text,booker text,count integer,receive text,date text);
CREATE TABLE Repare(id integer primary key,eqNo text);
CREATE TABLE Clear(id integer primary key,eqNo text);
CREATE TABLE Power(UserLoginName text,menu_id integer);
CREATE TABLE InventoryDetail(id integer primary key,recNumber text,eqNo text,Count integer);
-- Filled on the handheld: the borrows and returns recorded there, waiting to be taken into the PC.
CREATE TABLE TempBorrow(id integer primary key,EqNo text,booker text,borrowDate text,receive text,returnDate text,AgencyCode text,DepartCode text);
CREATE TABLE TempReturn(id integer primary key,EqNo text,booker text,Receive text,ReturnDate text);
