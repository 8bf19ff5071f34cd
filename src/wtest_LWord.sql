create table wtest_LWord
(
    LWordUID int not null primary key,
    PostUser nvarchar(50) not null,
    PostTime datetime not null,
    TextContent nvarchar(2000) not null,
    ClientIP nvarchar(50) null
)
