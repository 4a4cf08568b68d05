-- The localization schema: one table per language, `en` being the master table. Further language
-- tables are created by LionConnection.AddLanguage in the same shape.
CREATE DATABASE IF NOT EXISTS `localization` DEFAULT CHARACTER SET utf8;

CREATE TABLE IF NOT EXISTS `localization`.`en` (
  `id` BIGINT UNSIGNED NOT NULL AUTO_INCREMENT,
  `Content` VARCHAR(256) NOT NULL,
  `Category` INT NULL DEFAULT 0,
  `Speaker` LONGTEXT NULL,
  `Notes` LONGTEXT NULL,
  PRIMARY KEY (`id`),
  UNIQUE INDEX `id_UNIQUE` (`id` ASC))
ENGINE = InnoDB
DEFAULT CHARACTER SET = utf8;
