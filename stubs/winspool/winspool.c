/*
 * 替身（stand-in）：代替 Windows 打印后台 winspool.drv（Mono 下由 Fendanor.Utility.dll.config 映射到本库 libwinspool.so）。
 * 只实现 PrinterUtility 调用的 OpenPrinterA / StartDocPrinterA / StartPagePrinter / WritePrinter / EndPagePrinter /
 * EndDocPrinter / ClosePrinter：每个打印任务的原始字节（ESC/POS）追加到环境变量 FENDANOR_SPOOL 所指文件夹里的
 * "<打印机名称>.prn"；FENDANOR_SPOOL 未设置或打印机名称为空时打开打印机失败，文件夹不存在时开始打印失败，如同系统中没有这台打印机。
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    char path[4096];
    FILE *file;
} Printer;

typedef struct
{
    const char *pDocName;
    const char *pOutputFile;
    const char *pDataType;
} DocInfo;

int OpenPrinterA(const char *name, Printer **handle, void *defaults)
{
    const char *spool = getenv("FENDANOR_SPOOL");
    *handle = NULL;
    if (name == NULL || name[0] == '\0' || spool == NULL)
    {
        return 0;
    }
    *handle = calloc(1, sizeof(Printer));
    snprintf((*handle)->path, sizeof((*handle)->path), "%s/%s.prn", spool, name);
    return 1;
}

int StartDocPrinterA(Printer *handle, int level, DocInfo *docInfo)
{
    if (handle == NULL || handle->file != NULL)
    {
        return 0;
    }
    handle->file = fopen(handle->path, "ab");
    return handle->file != NULL;
}

int StartPagePrinter(Printer *handle)
{
    return handle != NULL && handle->file != NULL;
}

int WritePrinter(Printer *handle, const void *bytes, int count, int *written)
{
    *written = 0;
    if (handle == NULL || handle->file == NULL)
    {
        return 0;
    }
    *written = (int)fwrite(bytes, 1, count, handle->file);
    return *written == count;
}

int EndPagePrinter(Printer *handle)
{
    return handle != NULL && handle->file != NULL;
}

int EndDocPrinter(Printer *handle)
{
    int ok;
    if (handle == NULL || handle->file == NULL)
    {
        return 0;
    }
    ok = fclose(handle->file) == 0;
    handle->file = NULL;
    return ok;
}

int ClosePrinter(Printer *handle)
{
    if (handle == NULL)
    {
        return 0;
    }
    if (handle->file != NULL)
    {
        fclose(handle->file);
    }
    free(handle);
    return 1;
}
