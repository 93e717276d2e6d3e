"""Runs UpdateSP.exe under Mono through stubs/host, and reads its output, log and the stand-in's databases."""
import os, re, sqlite3, subprocess
from pathlib import Path
import pytest

ROOT = Path(__file__).resolve().parents[1]
SCRIPT = (ROOT / "src/UpdateSP/spGetDocumentStatus.sql").read_text()


def run(host, **settings):
    done = subprocess.run([ROOT / "stubs/host", "mono", ROOT / "src/UpdateSP/bin/Debug/net48/UpdateSP.exe"],
                          env=dict(os.environ, UPDATESP_HOST=str(host), **settings),
                          capture_output=True, text=True, timeout=120)
    assert done.returncode == 0, done.stdout + done.stderr
    return done.stdout, (host / "base/Servidor de Aplicaciones/Update_spGetDocumentStatus.log").read_text().splitlines()


def query(host, database, sql):
    with sqlite3.connect(host / f"databases/{database}.db") as db:
        return db.execute(sql).fetchall()


@pytest.fixture(scope="module")
def host(tmp_path_factory):
    host = tmp_path_factory.mktemp("host")
    return (host, *run(host))


def test_catalogue_gets_each_missing_key_once(host):
    host, out, log = host
    assert "ADD_Catalogos Update success" in out.splitlines()
    assert query(host, "ADD_Catalogos", "SELECT c_ClaveProdServ, COUNT(*) FROM c_ClaveProdServ GROUP BY 1") == [
        ("01010101", 1), ("43211507", 1), ("50202306", 1), ("84111506", 1)]
    assert re.match(r"\d+/\d+/\d{4} ", log[0]) and re.match(r"\d+/\d+/\d{4} ", log[-1])
    assert "ADD_Catalogos Update successful" in log


def test_procedure_is_made_anew_in_each_listed_company_database(host):
    host, out, log = host
    for database in ("document_empresa1_metadata", "other_empresa1_metadata"):
        assert query(host, database, "SELECT name, text FROM sysobjects") == [("spGetDocumentStatus", SCRIPT)]
        assert f"{database} Update successful" in log
    assert "Error" not in out and "empresa2" not in out
    assert query(host, "document_empresa3_metadata", "SELECT text FROM sysobjects") != [(SCRIPT,)]


def test_login_failure_is_printed_and_logged_and_changes_nothing(tmp_path):
    out, log = run(tmp_path, UPDATESP_DBPASSWORD="wrong")
    assert "Error: Login failed for user 'sa'." in out.splitlines()
    assert "Login failed for user 'sa'." in log
    assert query(tmp_path, "ADD_Catalogos", "SELECT COUNT(*) FROM c_ClaveProdServ") == [(1,)]
    assert query(tmp_path, "document_empresa1_metadata", "SELECT text FROM sysobjects") != [(SCRIPT,)]


def test_folder_found_under_wow6432node_key(tmp_path):
    out, log = run(tmp_path, UPDATESP_WOW6432NODE="1")
    assert "ADD_Catalogos Update successful" in log and "other_empresa1_metadata Update successful" in log
