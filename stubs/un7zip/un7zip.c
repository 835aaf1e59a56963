/* Stand-in for the native un7zip library, over Debian's libarchive. */
#include <archive.h>
#include <archive_entry.h>
#include <locale.h>
#include <stdio.h>
#include <string.h>

static struct archive *open7z(const char *src)
{
    struct archive *a = archive_read_new();
    archive_read_support_format_7zip(a);
    if (archive_read_open_filename(a, src, 65536) != ARCHIVE_OK)
    {
        archive_read_free(a);
        return NULL;
    }
    return a;
}

/* 绝对路径或含 ".." 段的条目不解压 */
static int badPath(const char *p)
{
    const char *s;
    if (*p == '/')
        return 1;
    for (s = p; (s = strstr(s, "..")) != NULL; s += 2)
        if ((s == p || s[-1] == '/') && (s[2] == 0 || s[2] == '/'))
            return 1;
    return 0;
}

static int extract(const char *src, const char *dstDir, int *progress, int *totalFiles)
{
    struct archive *a, *w;
    struct archive_entry *e;
    char path[4096];
    const char *name;
    const void *buf;
    size_t size;
    la_int64_t off;
    int n = 0, r, rc = 0;

    if ((a = open7z(src)) == NULL)
        return 1;
    while ((r = archive_read_next_header(a, &e)) == ARCHIVE_OK || r == ARCHIVE_WARN)
        n++;
    archive_read_free(a);
    if (r != ARCHIVE_EOF)
        return 2;
    *totalFiles = n;

    if ((a = open7z(src)) == NULL)
        return 1;
    w = archive_write_disk_new();
    archive_write_disk_set_options(w, ARCHIVE_EXTRACT_TIME | ARCHIVE_EXTRACT_SECURE_SYMLINKS);
    while (rc == 0 && ((r = archive_read_next_header(a, &e)) == ARCHIVE_OK || r == ARCHIVE_WARN))
    {
        name = archive_entry_pathname(e);
        if (name == NULL || badPath(name))
        {
            rc = 3;
            break;
        }
        snprintf(path, sizeof path, "%s/%s", dstDir, name);
        archive_entry_set_pathname(e, path);
        if (archive_write_header(w, e) < ARCHIVE_WARN)
            rc = 4;
        while (rc == 0 && (r = archive_read_data_block(a, &buf, &size, &off)) == ARCHIVE_OK)
            if (archive_write_data_block(w, buf, size, off) < ARCHIVE_WARN)
                rc = 4;
        if (rc == 0 && r != ARCHIVE_EOF)
            rc = 2;
        if (rc == 0 && archive_write_finish_entry(w) < ARCHIVE_WARN)
            rc = 4;
        if (rc == 0)
            (*progress)++;
    }
    if (rc == 0 && r != ARCHIVE_EOF)
        rc = 2;
    archive_read_free(a);
    archive_write_free(w);
    return rc;
}

/* 返回 0 成功；1 打不开，2 归档损坏，3 非法路径，4 写入失败。
   文件名在本线程的 UTF-8 locale 下转换，非 ASCII 名以 UTF-8 写盘（进程的 C locale 转不了） */
int extract7z(const char *src, const char *dstDir, int *progress, int *totalFiles)
{
    locale_t utf8 = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0), old;
    int rc;

    if (utf8 == (locale_t)0)
        return extract(src, dstDir, progress, totalFiles);
    old = uselocale(utf8);
    rc = extract(src, dstDir, progress, totalFiles);
    uselocale(old);
    freelocale(utf8);
    return rc;
}
