/*
 * Stand-in for Windows' device manager (Setupapi.dll and Cfgmgr32.dll) on machines that lack it.
 * It exports only the functions that src/SetupAPI.cs declares and answers from a device table:
 * the text file named by the environment variable STUB_DEVICES, one device a line,
 *   instance-id state irq max-messages modes
 * with '-' where there is none and '#' starting a comment. state is "ok" or "problem".
 * The last two fields are read by the WMI stand-in (stubs/System.Management).
 * A device's DevInst is its 1-based place among the table's devices.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define CR_SUCCESS 0
#define CR_INVALID_POINTER 0x03
#define CR_NO_SUCH_DEVNODE 0x0D
#define CR_NO_MORE_LOG_CONF 0x0E
#define CR_NO_MORE_RES_DES 0x0F
#define CR_BUFFER_SMALL 0x1A
#define DN_HAS_PROBLEM 0x400
#define CM_PROB_FAILED_START 0x0A
#define ResType_IRQ 4

typedef struct {
    int32_t cbSize;
    unsigned char ClassGuid[16];
    int32_t DevInst;
    void *Reserved;
} SP_DEVINFO_DATA;

typedef struct {
    int32_t IRQD_Count;
    int32_t IRQD_Type;
    int32_t IRQD_Flags;
    int32_t IRQD_Alloc_Num;
    int32_t IRQD_Affinity;
} IRQ_DES_32;

typedef struct {
    int problem;
    int has_irq;
    int irq;
} device;

/* A log configuration or a resource descriptor handed out to the caller. */
typedef struct {
    int is_res_des;
    int irq;
} handle;

/* Finds a device of the table by instance id (compared without case) or, when id is NULL, by
 * its 1-based place; fills dev and returns its place, or 0 when it is not there. */
static int find_device(const char *id, int place, device *dev)
{
    const char *path = getenv("STUB_DEVICES");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[1024], name[512], state[32], irq[32];
    int count = 0, found = 0;
    if (!file)
        return 0;
    while (!found && fgets(line, sizeof line, file)) {
        char *comment = strchr(line, '#');
        if (comment)
            *comment = '\0';
        if (sscanf(line, "%511s %31s %31s", name, state, irq) < 3)
            continue;
        ++count;
        if (id ? strcasecmp(id, name) == 0 : count == place) {
            dev->problem = strcmp(state, "problem") == 0;
            dev->has_irq = strcmp(irq, "-") != 0;
            dev->irq = atoi(irq);
            found = count;
        }
    }
    fclose(file);
    return found;
}

void *SetupDiCreateDeviceInfoListExW(void *ClassGuid, void *hwndParent, void *MachineName, void *Reserved)
{
    return malloc(1);
}

int SetupDiOpenDeviceInfoW(void *DeviceInfoSet, const uint16_t *DeviceInstanceId, void *hwndParent,
    int OpenFlags, SP_DEVINFO_DATA *DeviceInfoData)
{
    char id[512];
    size_t i = 0;
    device dev;
    if (!DeviceInfoSet || !DeviceInstanceId || !DeviceInfoData)
        return 0;
    for (; DeviceInstanceId[i] && i < sizeof id - 1; ++i)
        id[i] = DeviceInstanceId[i] < 128 ? (char)DeviceInstanceId[i] : '?';
    id[i] = '\0';
    DeviceInfoData->DevInst = find_device(id, 0, &dev);
    return DeviceInfoData->DevInst != 0;
}

int SetupDiDestroyDeviceInfoList(void *DeviceInfoSet)
{
    free(DeviceInfoSet);
    return 1;
}

int CM_Get_DevNode_Status_Ex(int *pulStatus, int *pulProblemNumber, int dnDevInst, int ulFlags, void *hMachine)
{
    device dev;
    if (!pulStatus || !pulProblemNumber)
        return CR_INVALID_POINTER;
    if (!find_device(NULL, dnDevInst, &dev))
        return CR_NO_SUCH_DEVNODE;
    *pulStatus = dev.problem ? DN_HAS_PROBLEM : 0;
    *pulProblemNumber = dev.problem ? CM_PROB_FAILED_START : 0;
    return CR_SUCCESS;
}

int CM_Get_First_Log_Conf_Ex(handle **plcLogConf, int dnDevInst, int ulFlags, void *hMachine)
{
    device dev;
    if (!plcLogConf)
        return CR_INVALID_POINTER;
    if (!find_device(NULL, dnDevInst, &dev))
        return CR_NO_SUCH_DEVNODE;
    if (!dev.has_irq)
        return CR_NO_MORE_LOG_CONF;
    *plcLogConf = calloc(1, sizeof(handle));
    (*plcLogConf)->irq = dev.irq;
    return CR_SUCCESS;
}

int CM_Free_Log_Conf_Handle(handle *lcLogConf)
{
    free(lcLogConf);
    return CR_SUCCESS;
}

/* A log configuration holds one IRQ descriptor, which has no next one. */
int CM_Get_Next_Res_Des_Ex(handle **prdResDes, handle *rdResDes, int ForResource, int *pResourceID,
    int ulFlags, void *hMachine)
{
    if (!prdResDes || !rdResDes || !pResourceID)
        return CR_INVALID_POINTER;
    if (rdResDes->is_res_des || ForResource != ResType_IRQ)
        return CR_NO_MORE_RES_DES;
    *prdResDes = calloc(1, sizeof(handle));
    (*prdResDes)->is_res_des = 1;
    (*prdResDes)->irq = rdResDes->irq;
    *pResourceID = ResType_IRQ;
    return CR_SUCCESS;
}

int CM_Free_Res_Des_Handle(handle *rdResDes)
{
    free(rdResDes);
    return CR_SUCCESS;
}

int CM_Get_Res_Des_Data_Size_Ex(int *pulSize, handle *rdResDes, int ulFlags, void *hMachine)
{
    if (!pulSize || !rdResDes)
        return CR_INVALID_POINTER;
    *pulSize = sizeof(IRQ_DES_32);
    return CR_SUCCESS;
}

int CM_Get_Res_Des_Data_Ex(handle *rdResDes, void *Buffer, int BufferLen, int ulFlags, void *hMachine)
{
    IRQ_DES_32 irqd = { 0 };
    if (!rdResDes || !Buffer)
        return CR_INVALID_POINTER;
    if (BufferLen < (int)sizeof irqd)
        return CR_BUFFER_SMALL;
    irqd.IRQD_Alloc_Num = rdResDes->irq;
    memcpy(Buffer, &irqd, sizeof irqd);
    return CR_SUCCESS;
}
