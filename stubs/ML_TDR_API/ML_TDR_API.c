/*
 * Stand-in for the board vendor's native ML_TDR_API library, which is not distributed.
 * It is an in-memory board: no connection is opened and no device is reached.
 * Each instance has a connected flag; the board keeps a 16-bit value per (Index, Reg),
 * read as 0 until written. Built by ML.csproj into libML_TDR_API.so where the OS is not Windows.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>

#define DEVTEST_INDEX 0
#define MODEL_NUMBER_REG 0x0C
#define BOARD_ID_REG 0x14

typedef struct
{
    uint16_t index;
    uint16_t reg;
    uint16_t value;
} board_register;

static bool connected[65536];
static board_register *registers;
static size_t register_count;

static board_register *find_register(uint16_t index, uint16_t reg, bool create)
{
    for (size_t i = 0; i < register_count; i++)
        if (registers[i].index == index && registers[i].reg == reg)
            return &registers[i];
    if (!create)
        return NULL;
    board_register *grown = realloc(registers, (register_count + 1) * sizeof(board_register));
    if (grown == NULL)
        return NULL;
    registers = grown;
    registers[register_count] = (board_register){ index, reg, 0 };
    return &registers[register_count++];
}

static int32_t read_register(uint16_t index, uint16_t reg)
{
    board_register *found = find_register(index, reg, false);
    return found == NULL ? 0 : found->value;
}

bool APIConnect(uint16_t instance, const char *ip, int32_t isCoherent)
{
    (void)isCoherent;
    if (ip == NULL || ip[0] == '\0')
        return false;
    connected[instance] = true;
    return true;
}

bool APIDisconnect(uint16_t instance)
{
    connected[instance] = false;
    return true;
}

bool APIAccessBoardRegister(uint16_t instance, uint16_t readWrite, uint16_t index, uint16_t reg, uint16_t *data)
{
    if (!connected[instance] || data == NULL)
        return false;
    if (readWrite == 0)
    {
        *data = (uint16_t)read_register(index, reg);
        return true;
    }
    board_register *target = find_register(index, reg, true);
    if (target == NULL)
        return false;
    target->value = *data;
    return true;
}

int32_t APIReadBoardID(uint16_t instance, const char *ip)
{
    (void)instance;
    (void)ip;
    return read_register(DEVTEST_INDEX, BOARD_ID_REG);
}

int32_t APIReadModelNumber(uint16_t instance, const char *ip)
{
    (void)instance;
    (void)ip;
    return read_register(DEVTEST_INDEX, MODEL_NUMBER_REG);
}
