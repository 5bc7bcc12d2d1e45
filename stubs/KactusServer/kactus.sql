-- Datos del servidor Kactus de reemplazo (stubs/KactusServer): se cargan en una base SQLite en memoria al iniciar.
create table usuarios (usuario text primary key, clave text not null, nombre text);
insert into usuarios values ('admin', 'kactus', 'Administrador');
create table programas (codigo text primary key, ruta text);
insert into programas values ('NMPAPSW', 'C:\Kactus\NmPapsw.exe'), ('NMLIQUI', 'C:\Kactus\NmLiqui.exe');
create table pagos (id integer primary key, valor integer check (valor > 0), aprobado_por text);
insert into pagos (id, valor) values (1, 1500000), (2, 820000), (3, 430000);
create table salidas (programa text, usuario text, fecha text);
create table rmt (id integer primary key, empresa text, usuario text, datos text);
create table consultas (nombre text primary key, sql text);
insert into consultas values ('ProgramasPorCodigo', 'select codigo, ruta from programas where codigo like @p1 order by codigo');
