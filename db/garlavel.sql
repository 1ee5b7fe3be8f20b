-- Garlavel schema for MariaDB (run with lower_case_table_names=1: the code writes TABELA_FUN,
-- Tabela_Fun and tabela_config for the same tables). Re-runnable.
-- Load: mysql < db/garlavel.sql

CREATE DATABASE IF NOT EXISTS garlavel CHARACTER SET utf8mb4;

CREATE USER IF NOT EXISTS 'garlavel'@'localhost' IDENTIFIED BY 'garlavel';
CREATE USER IF NOT EXISTS 'garlavel'@'127.0.0.1' IDENTIFIED BY 'garlavel';
GRANT ALL PRIVILEGES ON garlavel.* TO 'garlavel'@'localhost';
GRANT ALL PRIVILEGES ON garlavel.* TO 'garlavel'@'127.0.0.1';
FLUSH PRIVILEGES;

USE garlavel;

-- Payment methods; Credenciais holds a provider's settings ("TIPO|...").
CREATE TABLE IF NOT EXISTS Tabela_Pgto (
    Codigo INT NOT NULL PRIMARY KEY,
    Descricao VARCHAR(100) NULL,
    Credenciais TEXT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The one settings row: Senha is the ciphered master password, Minha_UN this store's unit.
CREATE TABLE IF NOT EXISTS Tabela_Config (
    Codigo INT NOT NULL PRIMARY KEY,
    Senha VARCHAR(100) NULL,
    Minha_UN INT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Employees. Senha_Auxiliar stays NULL by default: DbSeguranca compares (Senha + Senha_Auxiliar),
-- a numeric addition in MariaDB, which NULL keeps from matching.
CREATE TABLE IF NOT EXISTS TABELA_FUN (
    Codigo INT NOT NULL PRIMARY KEY,
    Nome VARCHAR(60) NULL,
    Senha VARCHAR(100) NULL,
    Senha_Auxiliar VARCHAR(100) NULL DEFAULT NULL,
    Gerente TINYINT(1) NOT NULL DEFAULT 0,
    Vendedor TINYINT(1) NOT NULL DEFAULT 0,
    Operador TINYINT(1) NOT NULL DEFAULT 0,
    Administrativo TINYINT(1) NOT NULL DEFAULT 0,
    Loja INT NOT NULL DEFAULT -1,
    Mestre TINYINT(1) NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Permissions and orders by code and employee. HABILITADO is never NULL (Ordenacao inserts
-- rows without it), so PermissoesV6 reads a bool and never inserts the same key twice.
CREATE TABLE IF NOT EXISTS TABELA_HABILITA (
    CODIGO INT NOT NULL,
    FUNCIONARIO INT NOT NULL,
    HABILITADO TINYINT(1) NOT NULL DEFAULT 0,
    ORDEM INT NULL,
    PRIMARY KEY (CODIGO, FUNCIONARIO)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Business units.
CREATE TABLE IF NOT EXISTS Tabela_Unidade_Negocio (
    Codigo INT NOT NULL PRIMARY KEY
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

INSERT IGNORE INTO Tabela_Config (Codigo, Senha, Minha_UN) VALUES (1, NULL, 1);
INSERT IGNORE INTO Tabela_Pgto (Codigo, Descricao, Credenciais) VALUES (1000038, 'Pix', '');
