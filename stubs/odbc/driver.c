/*
 * Stand-in for the "SQL Server" and "iSeries Access ODBC Driver" ODBC drivers, which can't be
 * had here: a thin layer over PostgreSQL's psqlodbcw.so. It is linked to psqlodbcw.so, so every
 * call that it doesn't define below is psqlodbc's. It defines only:
 *  - SQLDriverConnectW: the value of Database= in lower case (Brims -> brims);
 *  - SQLExecDirectW and SQLPrepareW: outside '...' literals and "..." names, [name] -> "name"
 *    and NAME# -> "name#", both in lower case; then psqlodbc's own call.
 * Build: gcc -shared -fPIC -DPSQLODBC='"<dir>/psqlodbcw.so"' driver.c <dir>/psqlodbcw.so -ldl
 */
#include <dlfcn.h>
#include <stdlib.h>
#include <sql.h>
#include <sqlext.h>

static void *psqlodbc(const char *name)
{
    static void *handle;
    if (handle == NULL)
        handle = dlopen(PSQLODBC, RTLD_NOW);
    return handle == NULL ? NULL : dlsym(handle, name);
}

static SQLWCHAR lower(SQLWCHAR c)
{
    return (c >= 'A' && c <= 'Z') ? (SQLWCHAR)(c + 32) : c;
}

static int word(SQLWCHAR c)
{
    return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '_';
}

static SQLINTEGER length(const SQLWCHAR *text, SQLINTEGER len)
{
    if (len == SQL_NTS)
        for (len = 0; text[len] != 0; len++)
            ;
    return len;
}

/* A new string with NUL at its end; the caller frees it. */
static SQLWCHAR *rewrite(const SQLWCHAR *in, SQLINTEGER len)
{
    SQLWCHAR *out = malloc((3 * (size_t)len + 1) * sizeof(SQLWCHAR));
    SQLINTEGER i = 0, n = 0, j;
    while (i < len) {
        SQLWCHAR c = in[i];
        if (c == '\'' || c == '"') {
            do
                out[n++] = in[i++];
            while (i < len && in[i] != c);
            if (i < len)
                out[n++] = in[i++];
        } else if (c == '[') {
            for (j = i + 1; j < len && in[j] != ']'; j++)
                ;
            out[n++] = '"';
            for (i++; i < j; i++)
                out[n++] = lower(in[i]);
            out[n++] = '"';
            i = j + 1;
        } else if (word(c) && (i == 0 || !word(in[i - 1]))) {
            for (j = i; j < len && word(in[j]); j++)
                ;
            if (j < len && in[j] == '#') {
                out[n++] = '"';
                for (; i <= j; i++)
                    out[n++] = lower(in[i]);
                out[n++] = '"';
            } else {
                for (; i < j; i++)
                    out[n++] = in[i];
            }
        } else {
            out[n++] = in[i++];
        }
    }
    out[n] = 0;
    return out;
}

/* psqlodbc's own call, given the rewritten text. */
static SQLRETURN statement(const char *name, SQLHSTMT stmt, SQLWCHAR *text, SQLINTEGER len)
{
    SQLRETURN (*real)(SQLHSTMT, SQLWCHAR *, SQLINTEGER) = psqlodbc(name);
    SQLWCHAR *sql = rewrite(text, length(text, len));
    SQLRETURN rc = real(stmt, sql, SQL_NTS);
    free(sql);
    return rc;
}

SQLRETURN SQL_API SQLExecDirectW(SQLHSTMT stmt, SQLWCHAR *text, SQLINTEGER len)
{
    return statement("SQLExecDirectW", stmt, text, len);
}

SQLRETURN SQL_API SQLPrepareW(SQLHSTMT stmt, SQLWCHAR *text, SQLINTEGER len)
{
    return statement("SQLPrepareW", stmt, text, len);
}

SQLRETURN SQL_API SQLDriverConnectW(SQLHDBC dbc, SQLHWND window, SQLWCHAR *in, SQLSMALLINT len,
                                    SQLWCHAR *out, SQLSMALLINT max, SQLSMALLINT *outlen,
                                    SQLUSMALLINT completion)
{
    static const char key[] = "database=";
    SQLRETURN (*real)(SQLHDBC, SQLHWND, SQLWCHAR *, SQLSMALLINT, SQLWCHAR *, SQLSMALLINT,
                      SQLSMALLINT *, SQLUSMALLINT) = psqlodbc("SQLDriverConnectW");
    SQLINTEGER n = length(in, len), i, k;
    SQLWCHAR *text = malloc(((size_t)n + 1) * sizeof(SQLWCHAR));
    SQLRETURN rc;
    for (i = 0; i < n; i++)
        text[i] = in[i];
    text[n] = 0;
    for (i = 0; i < n; i++) {
        if (i > 0 && text[i - 1] != ';')
            continue;
        for (k = 0; key[k] != 0 && i + k < n && lower(text[i + k]) == key[k]; k++)
            ;
        if (key[k] != 0)
            continue;
        for (i += k; i < n && text[i] != ';'; i++)
            text[i] = lower(text[i]);
    }
    rc = real(dbc, window, text, SQL_NTS, out, max, outlen, completion);
    free(text);
    return rc;
}
