-- Seed data for the SQL Server stand-in: table rota with a few units and several positions each.
-- Unit 1002 has two rows at its latest time (the export takes the larger id) and stands still;
-- unit 1003 has negative coordinates.
create table rota (
    id integer primary key,
    data text not null,
    unitid integer not null,
    latitude real not null,
    longitude real not null,
    velocidade integer not null,
    rumo integer not null,
    satelites integer not null
);

insert into rota (id, data, unitid, latitude, longitude, velocidade, rumo, satelites) values
    (1, '2026-12-01 10:00:00', 1001, 41.1496, -8.6109, 45, 90, 7),
    (2, '2026-12-01 10:00:30', 1001, 41.1502, -8.6051, 52, 85, 8),
    (7, '2026-12-01 10:01:00', 1001, 41.1511, -8.5987, 60, 80, 9),
    (3, '2026-12-01 09:58:00', 1002, 38.7223, -9.1393, 20, 180, 6),
    (4, '2026-12-01 10:02:00', 1002, 38.7230, -9.1400, 5, 175, 6),
    (6, '2026-12-01 10:02:00', 1002, 38.7231, -9.1401, 0, 170, 5),
    (5, '2026-12-01 10:03:00', 1003, -23.5505, -46.6333, 30, 270, 10),
    (8, '2026-12-01 09:59:00', 1003, -23.5499, -46.6301, 35, 265, 11);
