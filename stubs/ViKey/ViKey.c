/* Stand-in for the ViKey USB licence key's native library, a device these machines lack.
   It has the four functions that Dongle.cs imports and never finds a key: every call reports
   that no key is plugged in, so Dongle refuses as it does on a machine without one. */
#include <stdint.h>

#define VIKEY_ERROR_NO_KEY 0xA0100001u

uint32_t VikeyFind(uint32_t *pdwCount)
{
    *pdwCount = 0;
    return VIKEY_ERROR_NO_KEY;
}

uint32_t VikeyUserLogin(uint16_t index, const uint8_t *pUserPassword)
{
    (void)index;
    (void)pUserPassword;
    return VIKEY_ERROR_NO_KEY;
}

uint32_t Vikey3DesEncrypt(uint16_t index, uint16_t length, const uint8_t *source, uint8_t *result)
{
    (void)index;
    (void)length;
    (void)source;
    (void)result;
    return VIKEY_ERROR_NO_KEY;
}

uint32_t VikeyGetHID(uint16_t index, uint32_t *pdwHid)
{
    (void)index;
    *pdwHid = 0;
    return VIKEY_ERROR_NO_KEY;
}
