-- Production database of the configurator (DB/DBFlowmeter.cs). adevices keeps the current row of
-- each serial, ahistory its earlier versions (same columns, in the order of DBFlowmeter.tDevices).
-- The program sends every value as text. Fractional readings are kept as that text, since
-- FloatFormatter writes the decimal separator of the program's language ("25,50" under ru).
-- Whole numbers it parses back are NOT NULL DEFAULT 0; dates are DATETIME, NULL when cleared.
-- hard_name, package and the *_e columns are ENUMs: the Group Write window reads their items
-- (DBFlowmeter.GetEnumValues) as its option lists, item 0 being the default, so an item holds no
-- quote or parenthesis. The items are the texts the code compares: ЛИН/ТОКОВЫЙ/RS-485 and ''
-- (5901), T150/T90 and '' (5901), IP66..IP68 and T3..T6 (5901 Ex), a purpose containing ПРО,
-- Ex, the T3 packages В/ВД/М/МД and ''. magnsys_e, manufacturer_e and stateregister_e name no
-- options in the code and hold only ''.

CREATE DATABASE IF NOT EXISTS `brilato` DEFAULT CHARACTER SET utf8mb4;
USE `brilato`;

CREATE TABLE `adevices` (
  `id`                INT UNSIGNED NOT NULL AUTO_INCREMENT,
  `serial`            INT UNSIGNED NOT NULL DEFAULT 0,
  `device`            INT UNSIGNED NOT NULL DEFAULT 0,
  `hardware_id`       INT UNSIGNED NOT NULL DEFAULT 0,
  `flow_max`          VARCHAR(32) NOT NULL DEFAULT '0',
  `flow_cut`          VARCHAR(32) NOT NULL DEFAULT '0',
  `current`           VARCHAR(32) NOT NULL DEFAULT '0',
  `err`               INT UNSIGNED NOT NULL DEFAULT 0,
  `screen_rev`        INT NOT NULL DEFAULT 0,
  `screen_src`        INT NOT NULL DEFAULT 0,
  `screen_dn`         INT NOT NULL DEFAULT 0,
  `screen_cls`        VARCHAR(255) NOT NULL DEFAULT '',
  `verified`          INT NOT NULL DEFAULT 0,
  `screen_k`          VARCHAR(32) NOT NULL DEFAULT '0',
  `screen_b`          VARCHAR(32) NOT NULL DEFAULT '0',
  `rev_hard`          INT NOT NULL DEFAULT 0,
  `rev_soft`          INT NOT NULL DEFAULT 0,
  `rev_soft_brain`    INT NOT NULL DEFAULT 0,
  `rev_status`        INT NOT NULL DEFAULT 0,
  `rev_text`          VARCHAR(255) NOT NULL DEFAULT '',
  `total_p`           VARCHAR(32) NOT NULL DEFAULT '0',
  `total_n`           VARCHAR(32) NOT NULL DEFAULT '0',
  `total_m`           BIGINT UNSIGNED NOT NULL DEFAULT 0,
  `cal_zero`          VARCHAR(32) NOT NULL DEFAULT '0',
  `net_addr`          INT NOT NULL DEFAULT 0,
  `out_1`             INT NOT NULL DEFAULT 0,
  `out_2`             INT NOT NULL DEFAULT 0,
  `out_cmp1`          VARCHAR(32) NOT NULL DEFAULT '0',
  `out_cmp2`          VARCHAR(32) NOT NULL DEFAULT '0',
  `out_pulse`         VARCHAR(32) NOT NULL DEFAULT '0',
  `type`              INT NOT NULL DEFAULT 0,
  `time`              DATETIME NULL,
  `created`           DATETIME NULL,
  `updated`           DATETIME NULL,
  `calibr`            DATETIME NULL,
  `verify`            DATETIME NULL,
  `packed`            DATETIME NULL,
  `shipped`           DATETIME NULL,
  `location`          INT NOT NULL DEFAULT 0,
  `comment`           VARCHAR(255) NOT NULL DEFAULT '',
  `eml`               INT UNSIGNED NOT NULL DEFAULT 0,
  `nopowerunit`       INT NOT NULL DEFAULT 0,
  `tempclass`         INT NOT NULL DEFAULT 0,
  `pmax`              INT NOT NULL DEFAULT 0,
  `protection`        INT NOT NULL DEFAULT 0,
  `electrode`         INT NOT NULL DEFAULT 0,
  `produced`          DATETIME NULL,
  `hard_name`         ENUM('RS','К','СВ','М','T3','T1') NOT NULL DEFAULT 'RS',
  `service`           INT UNSIGNED NOT NULL DEFAULT 0,
  `joining_e`         ENUM('Сэндвич','Фланец','Муфта') NOT NULL DEFAULT 'Сэндвич',
  `purpose_e`         ENUM('Обычный','ПРО','Ex') NOT NULL DEFAULT 'Обычный',
  `magnsys_e`         ENUM('') NOT NULL DEFAULT '',
  `modification_e`    ENUM('С индикатором','Без индикатора') NOT NULL DEFAULT 'С индикатором',
  `tempclass_e`       ENUM('','T90','T150') NOT NULL DEFAULT '',
  `pmax_e`            ENUM('>16','>25','>40') NOT NULL DEFAULT '>16',
  `protection_e`      ENUM('IP66','IP67','IP68','T3','T4','T5','T6') NOT NULL DEFAULT 'IP66',
  `electrode_e`       ENUM('Нерж. 316L','Ti','C276') NOT NULL DEFAULT 'Нерж. 316L',
  `interface_e`       ENUM('','ЛИН','ТОКОВЫЙ','RS-485') NOT NULL DEFAULT '',
  `manufacturer_e`    ENUM('') NOT NULL DEFAULT '',
  `length`            INT NOT NULL DEFAULT 0,
  `stateregister_e`   ENUM('') NOT NULL DEFAULT '',
  `rev_nonmetrologic` INT NOT NULL DEFAULT 0,
  `package`           ENUM('','В','ВД','М','МД') NOT NULL DEFAULT '',
  PRIMARY KEY (`id`),
  KEY `serial` (`serial`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ahistory` LIKE `adevices`;

CREATE TABLE `renewed` (
  `id`        INT UNSIGNED NOT NULL AUTO_INCREMENT,
  `serial`    INT UNSIGNED NOT NULL DEFAULT 0,
  `newserial` INT UNSIGNED NOT NULL DEFAULT 0,
  `type`      INT UNSIGNED NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `crm_main` (
  `id`          INT UNSIGNED NOT NULL AUTO_INCREMENT,
  `serial`      INT UNSIGNED NOT NULL DEFAULT 0,
  `manuf_order` VARCHAR(255) NOT NULL DEFAULT '',
  `created`     DATETIME NULL,
  PRIMARY KEY (`id`)
) DEFAULT CHARSET=utf8mb4;
