/*
 * Stand-in for EXOnam.dll, the EXO name database, which can't be had here. Built with gcc into an
 * ELF shared object named EXOnam.dll, exporting the ordinals that EXOnameSupport.cs imports.
 *
 * A client is registered for a project folder; lookups read the plain text name table
 * <project folder>/EXOnam.txt, one entry a line, fields separated by spaces:
 *
 *   module <Name> <PLA> <ELA>                                  a controller
 *   dpac <Module> <DPac file> <Ln>                             a DPac of that controller
 *   variable <Module>.<Name> <Ln> <Addr> <Type> <Class>        a variable
 *
 * Type is one letter of I X R L H $ (EXOcom.DataType: integer, index, real, logic, huge, string);
 * Class is one letter of V Q B T L C (EXOnameSupport.EXODataClass: VPac, QPac, BPac, Text, Local,
 * CodeFile). Names are compared without case. Strings arrive as UTF-16.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define EXOname_ModuleNotFound 0x00000002u
#define EXOname_DPacNotFound 0x00000004u
#define EXOname_VariableNotFound 0x00000020u

#define MAX_CLIENTS 64
#define MAX_TEXT 1024

static char *clients[MAX_CLIENTS]; /* project folder of each handle (handle = index + 1) */

/* UTF-16 to UTF-8, cut at size. */
static void to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    while (in && *in && n + 4 < size) {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
}

static FILE *open_table(uint32_t hClient)
{
    char path[MAX_TEXT + 16];
    if (hClient == 0 || hClient > MAX_CLIENTS || !clients[hClient - 1])
        return NULL;
    snprintf(path, sizeof path, "%s/EXOnam.txt", clients[hClient - 1]);
    return fopen(path, "r");
}

/* Finds module by name (when name is set) or by address; fills the others. */
static int find_module(uint32_t hClient, char *name, unsigned *pla, unsigned *ela)
{
    char line[MAX_TEXT], n[256];
    unsigned p, e;
    int found = 0;
    FILE *f = open_table(hClient);
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        if (sscanf(line, "module %255s %u %u", n, &p, &e) != 3)
            continue;
        if (*name ? strcasecmp(n, name) == 0 : (p == *pla && e == *ela)) {
            strcpy(name, n);
            *pla = p;
            *ela = e;
            found = 1;
        }
    }
    fclose(f);
    return found;
}

int32_t EXOnameRegClientW(const uint16_t *ProjectDir, uint32_t *hClient, uintptr_t MsgEntryPoint,
                          uintptr_t *MsgNo, uint32_t ClientAttrs, uintptr_t InFlags, uint32_t *OutFlags,
                          const uint16_t *ObjName) __asm__("\"#148\"");
int32_t EXOnameRegClientW(const uint16_t *ProjectDir, uint32_t *hClient, uintptr_t MsgEntryPoint,
                          uintptr_t *MsgNo, uint32_t ClientAttrs, uintptr_t InFlags, uint32_t *OutFlags,
                          const uint16_t *ObjName)
{
    char dir[MAX_TEXT];
    to_utf8(ProjectDir, dir, sizeof dir);
    for (char *c = dir; *c; c++)
        if (*c == '\\')
            *c = '/';
    *hClient = 0;
    *MsgNo = 0;
    *OutFlags = 0;
    for (int i = 0; i < MAX_CLIENTS; i++) {
        if (!clients[i]) {
            clients[i] = strdup(dir);
            *hClient = (uint32_t)i + 1;
            return 1;
        }
    }
    return 0;
}

void EXOnameUnRegClient(uint32_t *hClient) __asm__("\"#126\"");
void EXOnameUnRegClient(uint32_t *hClient)
{
    if (*hClient > 0 && *hClient <= MAX_CLIENTS) {
        free(clients[*hClient - 1]);
        clients[*hClient - 1] = NULL;
    }
    *hClient = 0;
}

int32_t EXOnameDPacNameToDPacProps(uint32_t hClient, uint16_t PLA, uint16_t ELA, const uint16_t *DPacName,
                                   uint16_t *Ln, uint32_t *Rows, uint32_t *BlkSz, uint32_t *Cols,
                                   uint32_t InFlags, uint32_t *OutFlags) __asm__("\"#143\"");
int32_t EXOnameDPacNameToDPacProps(uint32_t hClient, uint16_t PLA, uint16_t ELA, const uint16_t *DPacName,
                                   uint16_t *Ln, uint32_t *Rows, uint32_t *BlkSz, uint32_t *Cols,
                                   uint32_t InFlags, uint32_t *OutFlags)
{
    char module[256] = "", wanted[256], line[MAX_TEXT], m[256], d[256];
    unsigned pla = PLA, ela = ELA, ln;
    FILE *f;
    *Ln = 0;
    *Rows = *BlkSz = *Cols = 0;
    if (!find_module(hClient, module, &pla, &ela)) {
        *OutFlags = EXOname_ModuleNotFound;
        return 0;
    }
    to_utf8(DPacName, wanted, sizeof wanted);
    *OutFlags = EXOname_DPacNotFound;
    f = open_table(hClient);
    while (f && fgets(line, sizeof line, f)) {
        if (sscanf(line, "dpac %255s %255s %u", m, d, &ln) == 3 && strcasecmp(m, module) == 0 &&
            strcasecmp(d, wanted) == 0) {
            *Ln = (uint16_t)ln;
            *OutFlags = 0;
            break;
        }
    }
    if (f)
        fclose(f);
    return *OutFlags == 0;
}

int32_t EXOnameObjNameToVarAddrWL(uint32_t hClient, const uint16_t *ObjName, uint8_t *PLA, uint8_t *ELA,
                                  uint32_t *Ln, uint32_t *Addr, int32_t *DataType, int32_t *DataClass,
                                  uint32_t InFlags, uint32_t *OutFlags) __asm__("\"#145\"");
int32_t EXOnameObjNameToVarAddrWL(uint32_t hClient, const uint16_t *ObjName, uint8_t *PLA, uint8_t *ELA,
                                  uint32_t *Ln, uint32_t *Addr, int32_t *DataType, int32_t *DataClass,
                                  uint32_t InFlags, uint32_t *OutFlags)
{
    static const char types[] = "IXRLH$", classes[] = "?VQBTLC";
    char name[256], module[256], line[MAX_TEXT], v[256], t, c;
    unsigned pla = 0, ela = 0, ln, addr;
    char *dot;
    FILE *f;
    *PLA = *ELA = 0;
    *Ln = *Addr = 0;
    *DataType = *DataClass = 0;
    to_utf8(ObjName, name, sizeof name);
    dot = strchr(name, '.');
    snprintf(module, sizeof module, "%.*s", dot ? (int)(dot - name) : 0, name);
    if (!*module || !find_module(hClient, module, &pla, &ela)) {
        *OutFlags = EXOname_ModuleNotFound;
        return 0;
    }
    *OutFlags = EXOname_VariableNotFound;
    f = open_table(hClient);
    while (f && fgets(line, sizeof line, f)) {
        if (sscanf(line, "variable %255s %u %u %c %c", v, &ln, &addr, &t, &c) == 5 && strcasecmp(v, name) == 0 &&
            strchr(types, t) && strchr(classes + 1, c)) {
            *PLA = (uint8_t)pla;
            *ELA = (uint8_t)ela;
            *Ln = ln;
            *Addr = addr;
            *DataType = (int32_t)(strchr(types, t) - types);
            *DataClass = (int32_t)(strchr(classes, c) - classes);
            *OutFlags = 0;
            break;
        }
    }
    if (f)
        fclose(f);
    return *OutFlags == 0;
}
