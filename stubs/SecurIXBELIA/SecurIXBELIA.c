/*
 * Stand-in for SecurIXBELIA.dll, the maker's native licence helper called by
 * 001_solvaZa/src/objectTTS/Licence.cs (passGet, macAdGet). It always refuses:
 * macAdGet gives this machine's key (16 hex chars derived from the MAC address of
 * the first non-loopback interface), passGet gives a pass that no pass.txt can match:
 * it is fresh random per call and holds both ':' and '\n', while Licence compares it
 * only with text taken from one line (no '\n') or with the part before a ':' (no ':').
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/random.h>

static char keyBuf[17];
static __thread char passBuf[40];

const char *macAdGet(void)
{
    struct dirent **list;
    char path[300], mac[64] = "";
    unsigned long long h = 14695981039346656037ULL;
    int n, i;

    n = scandir("/sys/class/net", &list, NULL, alphasort);
    for (i = 0; i < n; i++) {
        if (mac[0] == 0 && list[i]->d_name[0] != '.' && strcmp(list[i]->d_name, "lo") != 0) {
            FILE *f;
            snprintf(path, sizeof(path), "/sys/class/net/%s/address", list[i]->d_name);
            if ((f = fopen(path, "r")) != NULL) {
                if (fgets(mac, sizeof(mac), f) == NULL || strncmp(mac, "00:00:00:00:00:00", 17) == 0)
                    mac[0] = 0;
                fclose(f);
            }
        }
        free(list[i]);
    }
    if (n >= 0)
        free(list);
    /* FNV-1a of the MAC text */
    for (i = 0; mac[i] != 0 && mac[i] != '\n'; i++) {
        h ^= (unsigned char)mac[i];
        h *= 1099511628211ULL;
    }
    snprintf(keyBuf, sizeof(keyBuf), "%016llX", h);
    return keyBuf;
}

const char *passGet(void)
{
    unsigned char rnd[16];
    int i;

    if (getrandom(rnd, sizeof(rnd), 0) != sizeof(rnd))
        memset(rnd, 0, sizeof(rnd));
    for (i = 0; i < 16; i++)
        sprintf(passBuf + i * 2, "%02x", rnd[i]);
    strcpy(passBuf + 32, ":\n");
    return passBuf;
}
