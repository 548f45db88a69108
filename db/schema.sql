-- The database of the application server stand-in (stubs/ApServer), for MariaDB.
-- Loading it makes a fresh database: the tables and procedures that ApServerProvider names.
DROP DATABASE IF EXISTS apserver;
CREATE DATABASE apserver CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'apserver'@'localhost' IDENTIFIED BY 'apserver';
CREATE USER IF NOT EXISTS 'apserver'@'127.0.0.1' IDENTIFIED BY 'apserver';
GRANT ALL ON apserver.* TO 'apserver'@'localhost';
GRANT ALL ON apserver.* TO 'apserver'@'127.0.0.1';
USE apserver;

-- form layout: one row per control of a form
CREATE TABLE messys03h (
    guid varchar(36) NOT NULL DEFAULT uuid() PRIMARY KEY,
    prog_no varchar(30), form_no varchar(50), obj_no varchar(50), obj_ty varchar(20), obj_bo varchar(50),
    gb varchar(100), tw varchar(100), en varchar(100), dsp_name varchar(100), map_name varchar(50),
    blank varchar(1), cmdbtn varchar(1), enable varchar(1), col_index int, tabindex int,
    obj_left int, obj_top int, width int, heigth int, datadef varchar(100), datatype varchar(20),
    lowerupper varchar(1), datadig int, keyintype varchar(20), lanauage varchar(10), selectmode varchar(10),
    winkey varchar(100), winlist varchar(255), winselectkey varchar(100), winselectval varchar(100),
    winsource varchar(255), wintitle varchar(100), winwidth int,
    rtd_ymd varchar(10), rtd_time varchar(8), rtd_user varchar(30), org_no varchar(30),
    rtd_lymd varchar(10), rtd_ltime varchar(8), rtd_luser varchar(30)
);

-- grid columns of a form: obj_no is the grid
CREATE TABLE messys03d1 (
    guid varchar(36) NOT NULL DEFAULT uuid() PRIMARY KEY,
    prog_no varchar(30), form_no varchar(50), obj_no varchar(50), col_index int, map_name varchar(50),
    gb varchar(100), tw varchar(100), en varchar(100), width int,
    rtd_ymd varchar(10), rtd_time varchar(8), rtd_user varchar(30), org_no varchar(30),
    rtd_lymd varchar(10), rtd_ltime varchar(8), rtd_luser varchar(30)
);

-- saved query conditions of a user on a form
CREATE TABLE messys06d2 (
    guid varchar(36) NOT NULL DEFAULT uuid() PRIMARY KEY,
    user_no varchar(30), prog_no varchar(30), form_no varchar(50),
    qu_lnk varchar(10), qu_fld varchar(50), qu_rem varchar(100), qu_val varchar(255), qu_chk varchar(1)
);

-- file paths of a user on a form
CREATE TABLE messys06d3 (
    guid varchar(36) NOT NULL DEFAULT uuid() PRIMARY KEY,
    user_no varchar(30), prog_no varchar(30), form_no varchar(50), file_ty varchar(20), file_ph varchar(255),
    rtd_ymd varchar(10), rtd_time varchar(8), rtd_user varchar(30), org_no varchar(30),
    rtd_lymd varchar(10), rtd_ltime varchar(8), rtd_luser varchar(30)
);

-- system parameters
CREATE TABLE messys10h (
    pb_no varchar(30) NOT NULL PRIMARY KEY,
    pb_value varchar(255)
);

-- foreign keys: fld_name of tab_name is used by fk_fld of fk_tab
CREATE TABLE messys12d3 (
    tab_name varchar(50), fld_name varchar(50), fk_tab varchar(50), fk_fld varchar(50)
);

-- enumerations
CREATE TABLE messys17h (
    enmkey varchar(50), enmcode varchar(30), enmvalue varchar(100)
);

-- accounting periods: sys_ym the last closed date, sys_end the last open date
CREATE TABLE maesys18h (
    sys_id varchar(30) NOT NULL PRIMARY KEY,
    sys_ym varchar(10), sys_end varchar(10)
);

-- attachments
CREATE TABLE mespbfile (
    guid varchar(36) NOT NULL DEFAULT uuid() PRIMARY KEY,
    code_no varchar(30), code_key varchar(100), file_name varchar(255), file_path varchar(255),
    rtd_ymd varchar(10), rtd_time varchar(8), rtd_user varchar(30), org_no varchar(30),
    rtd_lymd varchar(10), rtd_ltime varchar(8), rtd_luser varchar(30)
);

-- record of deleted rows
CREATE TABLE mesres01h (
    guid varchar(36) NOT NULL DEFAULT uuid() PRIMARY KEY,
    tab_name varchar(50), tab_keys varchar(255), tab_vals varchar(255),
    rtd_ymd varchar(10), rtd_time varchar(8), rtd_user varchar(30), org_no varchar(30),
    rtd_lymd varchar(10), rtd_ltime varchar(8), rtd_luser varchar(30)
);

-- the last number that sp_AutoNOA gave, by table, column, prefix and condition
CREATE TABLE mesautono (
    no_key varchar(32) NOT NULL PRIMARY KEY,
    last_no int NOT NULL
);

DELIMITER //

-- the user's rights on the form's controls
CREATE PROCEDURE sp_right_user_form(IN user_no varchar(30), IN prog_no varchar(30), IN form_no varchar(50))
BEGIN
    SELECT user_no AS user_no, h.obj_no, h.obj_ty, h.cmdbtn, h.enable
      FROM messys03h h
     WHERE h.prog_no = prog_no AND h.form_no = form_no
     ORDER BY h.tabindex, h.obj_no;
END //

-- the form's query fields: its controls bound to a column
CREATE PROCEDURE sp_sys03h_getformquery(IN prog_no varchar(30), IN form_no varchar(50))
BEGIN
    SELECT h.obj_no, h.map_name, h.gb, h.tw, h.en, h.datatype
      FROM messys03h h
     WHERE h.prog_no = prog_no AND h.form_no = form_no AND IFNULL(h.map_name, '') <> ''
     ORDER BY h.tabindex, h.obj_no;
END //

-- the grid's columns, caption in the language asked for
CREATE PROCEDURE sp_right_user_grid(IN user_no varchar(30), IN prog_no varchar(30), IN form_no varchar(50),
    IN dg_name varchar(50), IN lang varchar(10))
BEGIN
    SELECT d.map_name, d.col_index, d.width,
           CASE UPPER(lang) WHEN 'TW' THEN d.tw WHEN 'EN' THEN d.en ELSE d.gb END AS caption
      FROM messys03d1 d
     WHERE d.prog_no = prog_no AND d.form_no = form_no AND d.obj_no = dg_name
     ORDER BY d.col_index;
END //

-- the next number of syscode + date in column keycode of tablename, within valueList when given
CREATE PROCEDURE sp_AutoNOA(OUT autono varchar(20), IN sysdate varchar(20), IN sysid varchar(30),
    IN syscode varchar(10), IN tablename varchar(50), IN keycode varchar(50), IN valueList varchar(1000),
    IN cu_no varchar(30), IN su_no varchar(30), IN dp_no varchar(30), IN ch_sort varchar(30),
    IN sc_prno varchar(30), IN pa_no varchar(30))
BEGIN
    DECLARE prefix varchar(30);
    DECLARE nokey varchar(32);
    DECLARE nextno int;
    SET prefix = CONCAT(IFNULL(syscode, ''), REPLACE(REPLACE(LEFT(sysdate, 10), '/', ''), '-', ''));
    SET nokey = MD5(CONCAT_WS('|', tablename, keycode, prefix, IFNULL(valueList, '')));
    SET @ap_like = CONCAT(prefix, '%');
    SET @ap_sql = CONCAT('SELECT MAX(', keycode, ') INTO @ap_max FROM ', tablename, ' WHERE ', keycode, ' LIKE ?',
        IF(IFNULL(valueList, '') = '', '', CONCAT(' AND (', valueList, ')')));
    PREPARE st FROM @ap_sql;
    EXECUTE st USING @ap_like;
    DEALLOCATE PREPARE st;
    SET nextno = GREATEST(IFNULL(CAST(SUBSTRING(@ap_max, LENGTH(prefix) + 1) AS UNSIGNED), 0),
        IFNULL((SELECT a.last_no FROM mesautono a WHERE a.no_key = nokey), 0)) + 1;
    INSERT INTO mesautono (no_key, last_no) VALUES (nokey, nextno) ON DUPLICATE KEY UPDATE last_no = nextno;
    SET autono = CONCAT(prefix, LPAD(nextno, 4, '0'));
END //

DELIMITER ;
