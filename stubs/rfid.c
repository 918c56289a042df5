/*
 * A stand-in for the reader's native driver, built into librfid.so for machines that have no
 * reader. It is not the driver and models no RF: it keeps one reader in memory (two radios with
 * their registers, settings and nonvolatile memory, and three tags in the field with their
 * memory banks), reads each buffer at the offsets that Linkage writes, follows the pointers in
 * them as a driver would, and answers from that state. Every Startup begins a fresh state.
 */
#include <stdint.h>
#include <string.h>

/* The values of RalveTor.Constants that the stand-in answers or reads. */
enum { OK = 0, INVALID_HANDLE = -1, INVALID_PARAMETER = -2, BUFFER_TOO_SMALL = -3,
	RADIO_NOT_PRESENT = -6, RADIO_NOT_OPEN = -7, CURRENTLY_NOT_ALLOWED = -8, NO_TAG = -9,
	ACCESS_DENIED = -10 };
enum { RESERVED, EPC, TID, USER, BANKS };
enum { FIXEDQ, DYNAMICQ };
enum { DSB_ASK, PR_ASK };
enum { HALF_TARI, ONE_TARI };
enum { DR_8, DR_64_3 };
enum { FM0, M_4 };

#define RADIOS		2
#define PORTS		4
#define PROFILES	2
#define TAGS		3
#define WORDS		32		/* words in each memory bank of a tag */
#define MASKS		4		/* permalock mask words of a tag */
#define CRITERIA	8
#define SELECT		52		/* bytes of a select criterion: SelectMask and SelectAction */
#define POST_MATCH	74		/* bytes of a post-match criterion: match flag and SingulationMask */
#define NVMEM		1024	/* bytes of nonvolatile memory; the OEM data is its words */
#define MAC_ERROR	0x0005	/* the MAC register that holds the last tag error */

typedef void (*callback)(uint32_t count, const uint16_t *words);

struct version { uint32_t major, minor, patch; };
struct profile { uint32_t length, enabled; uint64_t id; uint32_t version, protocol, dense,
	wideband, narrowband, realtime, realtimeWideband, realtimeNarrowband;
	int32_t modulation, difference, divide, miller; };
struct port { int32_t state; uint32_t config[3]; };
struct criteria { uint32_t count; uint8_t entries[CRITERIA * POST_MATCH]; };

struct radio
{
	uint32_t cookie, regs[0x10000], profile, carrier, gpioConfig, gpioPins;
	uint16_t bypass[0x10000], profileRegs[PROFILES][0x10000];
	int32_t mode, power, responseMode, region, algorithm, tagGroup[3];
	uint32_t fixedQ[4], dynamicQ[6];	/* FixedQParms and DynamicQParms, length first */
	struct port ports[PORTS];
	struct criteria select, postMatch;
	uint8_t nvmem[NVMEM];
};

/* The reserved bank holds the kill password in words 0-1 and the access password in 2-3; the
   EPC bank holds CRC, PC and the EPC. A hidden tag is read protected. */
struct tag { uint16_t bank[BANKS][WORDS], permalock[MASKS]; uint32_t locked, killed, hidden, eas; };

static const struct version driver = { 1, 2, 0 }, firmware = { 2, 4, 0 };

static const struct profile profiles[PROFILES] =
{
	{ 0, 1, 0x1001, 1, 0, 0, 4, 2, 0, 0, 0, DSB_ASK, ONE_TARI, DR_8, FM0 },
	{ 0, 1, 0x1002, 2, 0, 1, 8, 4, 1, 6, 5, PR_ASK, HALF_TARI, DR_64_3, M_4 },
};

static struct
{
	uint32_t handle;	/* the one the last Startup gave; 0 after Shutdown */
	struct radio radios[RADIOS], *open;
	struct tag tags[TAGS];
} s;
static uint32_t startups;

#define TRY(call) do { int err_ = (call); if (err_) return err_; } while (0)
#define CHECK(h) TRY(check(h))

static int valid(uint32_t h)
{
	return s.handle && h == s.handle ? OK : INVALID_HANDLE;
}

static int check(uint32_t h)
{
	int err = valid(h);
	return err ? err : s.open ? OK : RADIO_NOT_OPEN;
}

static uint32_t password(const struct tag *t, int word)
{
	return (uint32_t)t->bank[RESERVED][word] << 16 | t->bank[RESERVED][word + 1];
}

/* A tag that answers an inventory: neither killed nor read protected. */
static int live(const struct tag *t)
{
	return !t->killed && !t->hidden;
}

static int refuse(int err)
{
	s.open->regs[MAC_ERROR] = (uint32_t)err;
	return err;
}

/* The first tag in the field that is not killed and is hidden or not as asked, as a reader
   singulates one; a tag with an access password refuses a command that carries another. */
static int singulate(uint32_t h, uint32_t access, uint32_t hidden, struct tag **tag)
{
	CHECK(h);
	for (int i = 0; i < TAGS; ++i)
	{
		struct tag *t = &s.tags[i];
		if (t->killed || t->hidden != hidden)
			continue;
		if (password(t, 2) && password(t, 2) != access)
			return refuse(ACCESS_DENIED);
		*tag = t;
		return OK;
	}
	return NO_TAG;
}

#define SINGULATE(h, access) struct tag *t; TRY(singulate(h, access, 0, &t))

static uint16_t *words(struct tag *t, uint32_t bank, uint32_t offset, uint32_t count)
{
	return bank < BANKS && (uint64_t)offset + count <= WORDS ? &t->bank[bank][offset] : NULL;
}

static int load(struct tag *t, uint32_t bank, uint32_t offset, uint32_t count, uint16_t *data)
{
	uint16_t *w = words(t, bank, offset, count);
	if (!w)
		return INVALID_PARAMETER;
	memcpy(data, w, count * 2);
	return OK;
}

/* Writes count words, or erases them where data is NULL; a locked bank refuses. */
static int store(struct tag *t, uint32_t bank, uint32_t offset, uint32_t count, const uint16_t *data)
{
	uint16_t *w = words(t, bank, offset, count);
	if (!w)
		return INVALID_PARAMETER;
	if (t->locked & 1u << bank)
		return refuse(ACCESS_DENIED);
	if (data)
		memcpy(w, data, count * 2);
	else
		memset(w, 0, count * 2);
	return OK;
}

static int storePassword(struct tag *t, int word, uint32_t value)
{
	uint16_t w[2] = { value >> 16, value & 0xFFFF };
	return store(t, RESERVED, word, 2, w);
}

/* Sets blocks in the permalock mask (a permalock is never undone), or reads the mask back. */
static int permalock(struct tag *t, uint32_t set, uint32_t offset, uint32_t count, uint16_t *mask)
{
	if ((uint64_t)offset + count > MASKS)
		return INVALID_PARAMETER;
	for (uint32_t i = 0; i < count; ++i)
	{
		if (set)
			t->permalock[offset + i] |= mask[i];
		else
			mask[i] = t->permalock[offset + i];
	}
	return OK;
}

/* Reports the PC and EPC of each live tag, limit tags at the most where limit is not 0. */
static int report(uint32_t h, callback cb, uint32_t limit)
{
	uint32_t n = 0;
	CHECK(h);
	for (int i = 0; i < TAGS && (!limit || n < limit); ++i)
	{
		struct tag *t = &s.tags[i];
		if (!live(t))
			continue;
		cb(1 + (t->bank[EPC][1] >> 11), &t->bank[EPC][1]);
		++n;
	}
	return OK;
}

/* The direct forms of lock and kill; the parms forms are the same after a leading length. */
struct lock { uint32_t access, bank, locked; };
struct kill { uint32_t access, kill; };

static int lock(uint32_t h, const struct lock *p)
{
	SINGULATE(h, p->access);
	if (p->bank >= BANKS)
		return INVALID_PARAMETER;
	t->locked = p->locked ? t->locked | 1u << p->bank : t->locked & ~(1u << p->bank);
	return OK;
}

static int kill(uint32_t h, const struct kill *p)
{
	SINGULATE(h, p->access);
	if (p->kill != password(t, 0))
		return refuse(ACCESS_DENIED);
	t->killed = 1;
	return OK;
}

/* library functions */

int RFID_Startup(uint32_t *handle, struct version *version, int32_t mode, uint64_t ip,
	uint32_t port, uint32_t timeout)
{
	memset(&s, 0, sizeof s);
	s.handle = *handle = ++startups;
	if (version)
		*version = driver;
	for (int i = 0; i < RADIOS; ++i)
	{
		struct radio *r = &s.radios[i];
		r->cookie = 0x100 + i;
		r->algorithm = DYNAMICQ;
		memcpy(r->fixedQ, (uint32_t[]){ sizeof r->fixedQ, 4, 0, 0 }, sizeof r->fixedQ);
		memcpy(r->dynamicQ, (uint32_t[]){ sizeof r->dynamicQ, 4, 0, 15, 0, 0 }, sizeof r->dynamicQ);
	}
	for (int i = 0; i < TAGS; ++i)
	{
		struct tag *t = &s.tags[i];
		t->bank[EPC][1] = 6 << 11;
		for (int w = 0; w < 6; ++w)
		{
			t->bank[EPC][2 + w] = (uint16_t)(0x1000 * (i + 1) + w);
			t->bank[USER][w] = (uint16_t)(0x100 * (i + 1) + w);
		}
		t->bank[TID][0] = 0xE280;
		t->bank[TID][1] = (uint16_t)(0x1100 + i);
		storePassword(t, 0, 0x76543210 + i);
		storePassword(t, 2, 0x01234560 + i);
	}
	return OK;
}

int RFID_Shutdown(uint32_t h)
{
	TRY(valid(h));
	s.handle = 0;
	s.open = NULL;
	return OK;
}

/* radio functions */

/* The header: length, total length, radio count, and at offset 12 a pointer to the list of
   pointers to the radio records; the list and records follow in the same buffer. */
int RFID_RetrieveAttachedRadiosList(uint32_t h, uint8_t *buffer, uint32_t flags)
{
	uint32_t size, count = RADIOS, total = 24 + RADIOS * (sizeof(void *) + 20);
	uint8_t *list = buffer + 24;
	TRY(valid(h));
	memcpy(&size, buffer + 4, 4);
	if (size < total)
		return BUFFER_TOO_SMALL;
	memcpy(buffer + 4, &total, 4);
	memcpy(buffer + 8, &count, 4);
	memcpy(buffer + 12, &list, sizeof list);
	for (int i = 0; i < RADIOS; ++i)
	{
		uint8_t *record = list + RADIOS * sizeof(void *) + 20 * i;
		uint32_t fields[5] = { 20, driver.major, driver.minor, driver.patch, s.radios[i].cookie };
		memcpy(record, fields, 20);
		memcpy(list + i * sizeof record, &record, sizeof record);
	}
	return OK;
}

int RFID_RadioOpen(uint32_t h, uint32_t cookie, int32_t mode)
{
	TRY(valid(h));
	for (int i = 0; i < RADIOS; ++i)
	{
		if (s.radios[i].cookie == cookie)
		{
			s.open = &s.radios[i];
			return OK;
		}
	}
	return RADIO_NOT_PRESENT;
}

int RFID_RadioClose(uint32_t h)
{
	CHECK(h);
	s.open = NULL;
	return OK;
}

int RFID_MacWriteRegister(uint32_t h, uint16_t address, uint32_t value)
{
	CHECK(h);
	s.open->regs[address] = value;
	return OK;
}

int RFID_MacReadRegister(uint32_t h, uint16_t address, uint32_t *value)
{
	CHECK(h);
	*value = s.open->regs[address];
	return OK;
}

int RFID_MacBypassWriteRegister(uint32_t h, uint16_t address, uint16_t value)
{
	CHECK(h);
	s.open->bypass[address] = value;
	return OK;
}

int RFID_MacBypassReadRegister(uint32_t h, uint16_t address, uint16_t *value)
{
	CHECK(h);
	*value = s.open->bypass[address];
	return OK;
}

/* A setting of the open radio that is set and got as it is. */
#define SETTING(set, get, field) \
	int set(uint32_t h, int32_t value) { CHECK(h); s.open->field = value; return OK; } \
	int get(uint32_t h, int32_t *value) { CHECK(h); *value = s.open->field; return OK; }

SETTING(RFID_RadioSetOperationMode, RFID_RadioGetOperationMode, mode)
SETTING(RFID_RadioSetPowerState, RFID_RadioGetPowerState, power)
SETTING(RFID_18K6CSetCurrentSingulationAlgorithm, RFID_18K6CGetCurrentSingulationAlgorithm, algorithm)

int RFID_RadioSetResponseDataMode(uint32_t h, int32_t type, int32_t mode)
{
	CHECK(h);
	s.open->responseMode = mode;
	return OK;
}

int RFID_RadioGetResponseDataMode(uint32_t h, int32_t type, int32_t *mode)
{
	CHECK(h);
	*mode = s.open->responseMode;
	return OK;
}

int RFID_MacSetRegion(uint32_t h, int32_t region, const void *config)
{
	CHECK(h);
	s.open->region = region;
	return OK;
}

int RFID_MacGetRegion(uint32_t h, int32_t *region, void *config)
{
	CHECK(h);
	*region = s.open->region;
	return OK;
}

int RFID_RadioSetCurrentLinkProfile(uint32_t h, uint32_t profile)
{
	CHECK(h);
	if (profile >= PROFILES)
		return INVALID_PARAMETER;
	s.open->profile = profile;
	return OK;
}

int RFID_RadioGetCurrentLinkProfile(uint32_t h, uint32_t *profile)
{
	CHECK(h);
	*profile = s.open->profile;
	return OK;
}

/* Fills all but the length, which tells how much room the caller gave. */
int RFID_RadioGetLinkProfile(uint32_t h, uint32_t profile, struct profile *p)
{
	CHECK(h);
	if (profile >= PROFILES)
		return INVALID_PARAMETER;
	if (p->length < sizeof *p)
		return BUFFER_TOO_SMALL;
	memcpy((uint8_t *)p + 4, (const uint8_t *)&profiles[profile] + 4, sizeof *p - 4);
	return OK;
}

int RFID_RadioWriteLinkProfileRegister(uint32_t h, uint32_t profile, uint16_t address, uint16_t value)
{
	CHECK(h);
	if (profile >= PROFILES)
		return INVALID_PARAMETER;
	s.open->profileRegs[profile][address] = value;
	return OK;
}

int RFID_RadioReadLinkProfileRegister(uint32_t h, uint32_t profile, uint16_t address, uint16_t *value)
{
	CHECK(h);
	if (profile >= PROFILES)
		return INVALID_PARAMETER;
	*value = s.open->profileRegs[profile][address];
	return OK;
}

static int carrier(uint32_t h, uint32_t on)
{
	CHECK(h);
	if (s.open->carrier == on)
		return CURRENTLY_NOT_ALLOWED;
	s.open->carrier = on;
	return OK;
}

int RFID_RadioTurnCarrierWaveOn(uint32_t h)
{
	return carrier(h, 1);
}

int RFID_RadioTurnCarrierWaveOff(uint32_t h)
{
	return carrier(h, 0);
}

#define PORT(h, n) CHECK(h); if (n >= PORTS) return INVALID_PARAMETER; struct port *a = &s.open->ports[n]

int RFID_AntennaPortGetStatus(uint32_t h, uint32_t port, int32_t *state)
{
	PORT(h, port);
	*state = a->state;
	return OK;
}

int RFID_AntennaPortSetState(uint32_t h, uint32_t port, int32_t state)
{
	PORT(h, port);
	a->state = state;
	return OK;
}

int RFID_AntennaPortSetConfiguration(uint32_t h, uint32_t port, const uint32_t *config)
{
	PORT(h, port);
	memcpy(a->config, config, sizeof a->config);
	return OK;
}

int RFID_AntennaPortGetConfiguration(uint32_t h, uint32_t port, uint32_t *config)
{
	PORT(h, port);
	memcpy(config, a->config, sizeof a->config);
	return OK;
}

/* Criteria come as a count (on a get, the room the caller gave), then a pointer to the entries. */
static int setCriteria(struct criteria *c, const uint8_t *buffer, size_t size)
{
	uint32_t count;
	const uint8_t *entries;
	memcpy(&count, buffer, 4);
	memcpy(&entries, buffer + 4, sizeof entries);
	if (count > CRITERIA)
		return INVALID_PARAMETER;
	c->count = count;
	memcpy(c->entries, entries, count * size);
	return OK;
}

static int getCriteria(const struct criteria *c, uint8_t *buffer, size_t size)
{
	uint32_t room;
	uint8_t *entries;
	memcpy(&room, buffer, 4);
	memcpy(&entries, buffer + 4, sizeof entries);
	memcpy(buffer, &c->count, 4);
	if (room < c->count)
		return BUFFER_TOO_SMALL;
	memcpy(entries, c->entries, c->count * size);
	return OK;
}

int RFID_18K6CSetSelectCriteria(uint32_t h, const uint8_t *buffer, uint32_t flags)
{
	CHECK(h);
	return setCriteria(&s.open->select, buffer, SELECT);
}

int RFID_18K6CGetSelectCriteria(uint32_t h, uint8_t *buffer)
{
	CHECK(h);
	return getCriteria(&s.open->select, buffer, SELECT);
}

int RFID_18K6CSetPostMatchCriteria(uint32_t h, const uint8_t *buffer, uint32_t flags)
{
	CHECK(h);
	return setCriteria(&s.open->postMatch, buffer, POST_MATCH);
}

int RFID_18K6CGetPostMatchCriteria(uint32_t h, uint8_t *buffer)
{
	CHECK(h);
	return getCriteria(&s.open->postMatch, buffer, POST_MATCH);
}

int RFID_18K6CSetQueryTagGroup(uint32_t h, const int32_t *group)
{
	CHECK(h);
	memcpy(s.open->tagGroup, group, sizeof s.open->tagGroup);
	return OK;
}

int RFID_18K6CGetQueryTagGroup(uint32_t h, int32_t *group)
{
	CHECK(h);
	memcpy(group, s.open->tagGroup, sizeof s.open->tagGroup);
	return OK;
}

/* The stored parameters of an algorithm, or NULL where the algorithm is unknown or the caller's
   length is not that of the algorithm's parameters. */
static uint32_t *singulation(int32_t algorithm, const uint32_t *parms)
{
	uint32_t *stored = algorithm == FIXEDQ ? s.open->fixedQ : algorithm == DYNAMICQ ? s.open->dynamicQ : NULL;
	return stored && parms[0] == stored[0] ? stored : NULL;
}

int RFID_18K6CSetSingulationAlgorithmParameters(uint32_t h, int32_t algorithm, const uint32_t *parms)
{
	uint32_t *stored;
	CHECK(h);
	if (!(stored = singulation(algorithm, parms)))
		return INVALID_PARAMETER;
	memcpy(stored, parms, parms[0]);
	return OK;
}

int RFID_18K6CGetSingulationAlgorithmParameters(uint32_t h, int32_t algorithm, uint32_t *parms)
{
	uint32_t *stored;
	CHECK(h);
	if (!(stored = singulation(algorithm, parms)))
		return INVALID_PARAMETER;
	memcpy(parms, stored, parms[0]);
	return OK;
}

/* tag operations through parms: length, access password, and the fields of each */

struct inventory { uint32_t length; callback report; };
struct access { uint32_t length, access, bank, offset, count; };
struct read { struct access a; callback report; };
struct write { struct access a; uint16_t data[WORDS]; };
struct permalock { uint32_t length, access, offset, count; uint16_t mask[MASKS]; };
struct protect { uint32_t length, access, enable; };

int RFID_18K6CTagInventory(uint32_t h, const struct inventory *p, uint32_t flags)
{
	return report(h, p->report, 0);
}

int RFID_18K6CTagRead(uint32_t h, const struct read *p, uint32_t flags)
{
	uint16_t *w;
	SINGULATE(h, p->a.access);
	if (!(w = words(t, p->a.bank, p->a.offset, p->a.count)))
		return INVALID_PARAMETER;
	p->report(p->a.count, w);
	return OK;
}

int RFID_18K6CTagWrite(uint32_t h, const struct write *p, uint32_t flags)
{
	SINGULATE(h, p->a.access);
	return store(t, p->a.bank, p->a.offset, p->a.count, p->data);
}

int RFID_18K6CTagBlockWrite(uint32_t h, const struct write *p, uint32_t flags)
{
	return RFID_18K6CTagWrite(h, p, flags);
}

int RFID_18K6CTagBlockErase(uint32_t h, const struct access *p, uint32_t flags)
{
	SINGULATE(h, p->access);
	return store(t, p->bank, p->offset, p->count, NULL);
}

int RFID_18K6CTagPermaLock(uint32_t h, struct permalock *p, uint32_t flags)
{
	SINGULATE(h, p->access);
	return permalock(t, 1, p->offset, p->count, p->mask);
}

int RFID_18K6CTagKill(uint32_t h, const uint32_t *p, uint32_t flags)
{
	return kill(h, (const struct kill *)(p + 1));
}

int RFID_18K6CTagLock(uint32_t h, const uint32_t *p, uint32_t flags)
{
	return lock(h, (const struct lock *)(p + 1));
}

int RFID_18K6CTagReadProtect(uint32_t h, const struct protect *p, uint32_t flags)
{
	SINGULATE(h, p->access);
	t->hidden = 1;
	return OK;
}

int RFID_18K6CTagResetReadProtect(uint32_t h, const struct protect *p, uint32_t flags)
{
	struct tag *t;
	TRY(singulate(h, p->access, 1, &t));
	t->hidden = 0;
	return OK;
}

int RFID_18K6CTagEASConfig(uint32_t h, const struct protect *p, uint32_t flags)
{
	SINGULATE(h, p->access);
	t->eas = p->enable;
	return OK;
}

/* Answers OK where a tag in the field has its EAS bit set, NO_TAG where none has. */
int RFID_18K6CTagEASAlarm(uint32_t h, const struct protect *p, uint32_t flags)
{
	CHECK(h);
	for (int i = 0; i < TAGS; ++i)
	{
		if (live(&s.tags[i]) && s.tags[i].eas)
			return OK;
	}
	return NO_TAG;
}

int RFID_18K6CCustTagReadProtect(uint32_t h, const struct protect *p, uint32_t flags)
{
	return RFID_18K6CTagReadProtect(h, p, flags);
}

int RFID_18K6CCustTagResetReadProtect(uint32_t h, const struct protect *p, uint32_t flags)
{
	return RFID_18K6CTagResetReadProtect(h, p, flags);
}

int RFID_18K6CCustTagEASConfig(uint32_t h, const struct protect *p, uint32_t flags)
{
	return RFID_18K6CTagEASConfig(h, p, flags);
}

int RFID_18K6CCustTagEASAlarm(uint32_t h, const struct protect *p, uint32_t flags)
{
	return RFID_18K6CTagEASAlarm(h, p, flags);
}

int RFID_RadioCancelOperation(uint32_t h, uint32_t flags)
{
	CHECK(h);
	return OK;
}

int RFID_RadioAbortOperation(uint32_t h, uint32_t flags)
{
	CHECK(h);
	return OK;
}

/* MAC functions */

/* Each block record is address, length, data pointer and flags, packed back to back. */
struct block { uint32_t address, length; const uint8_t *data; uint32_t flags; } __attribute__((packed));

int RFID_MacUpdateNonvolatileMemory(uint32_t h, uint32_t count, const struct block *blocks, int32_t flags)
{
	CHECK(h);
	for (uint32_t i = 0; i < count; ++i)
	{
		if ((uint64_t)blocks[i].address + blocks[i].length > NVMEM)
			return INVALID_PARAMETER;
		memcpy(s.open->nvmem + blocks[i].address, blocks[i].data, blocks[i].length);
	}
	return OK;
}

int RFID_MacReadOemData(uint32_t h, uint32_t address, uint32_t count, uint32_t *data)
{
	CHECK(h);
	if ((uint64_t)address + count > NVMEM / 4)
		return INVALID_PARAMETER;
	memcpy(data, s.open->nvmem + 4 * address, 4 * count);
	return OK;
}

int RFID_MacWriteOemData(uint32_t h, uint32_t address, uint32_t count, const uint32_t *data)
{
	CHECK(h);
	if ((uint64_t)address + count > NVMEM / 4)
		return INVALID_PARAMETER;
	memcpy(s.open->nvmem + 4 * address, data, 4 * count);
	return OK;
}

int RFID_MacGetVersion(uint32_t h, struct version *version)
{
	CHECK(h);
	*version = firmware;
	return OK;
}

int RFID_MacReset(uint32_t h, int32_t type)
{
	CHECK(h);
	memset(s.open->regs, 0, sizeof s.open->regs);
	return OK;
}

int RFID_MacClearError(uint32_t h)
{
	CHECK(h);
	s.open->regs[MAC_ERROR] = 0;
	return OK;
}

/* A locally administered address that ends in the radio's cookie. */
int RFID_GetMACAddress(uint32_t h, uint8_t *mac)
{
	CHECK(h);
	memcpy(mac, (uint8_t[]){ 0x02, 0, 0, 0, s.open->cookie >> 8, s.open->cookie & 0xFF }, 6);
	return OK;
}

/* GPIO */

int RFID_RadioSetGpioPinsConfiguration(uint32_t h, uint32_t mask, uint32_t configuration)
{
	CHECK(h);
	s.open->gpioConfig = (s.open->gpioConfig & ~mask) | (configuration & mask);
	return OK;
}

int RFID_RadioGetGpioPinsConfiguration(uint32_t h, uint32_t *configuration)
{
	CHECK(h);
	*configuration = s.open->gpioConfig;
	return OK;
}

int RFID_RadioWriteGpioPins(uint32_t h, uint32_t mask, uint32_t value)
{
	CHECK(h);
	s.open->gpioPins = (s.open->gpioPins & ~mask) | (value & mask);
	return OK;
}

int RFID_RadioReadGpioPins(uint32_t h, uint32_t mask, uint32_t *value)
{
	CHECK(h);
	*value = s.open->gpioPins & mask;
	return OK;
}

/* direct tag calls */

struct direct { uint32_t access; uint16_t offset, count, data[WORDS]; };	/* read EPC and TID */
struct word { uint32_t access; uint16_t value; };							/* read and write PC */
struct password { uint32_t access, value; };								/* read and write passwords */
/* The hand-built header of write EPC (the words follow inline) and read and write user (a
   pointer to the words follows). */
struct header { uint32_t length, access, retry; uint16_t offset, count; };
struct user { struct header h; uint16_t *data; };
struct blocklock { uint32_t length, access, set, retry, flags; uint16_t count, offset; uint16_t *mask; };

int RFID_18K6CTagReadEPC(uint32_t h, struct direct *p)
{
	SINGULATE(h, p->access);
	return load(t, EPC, 2 + p->offset, p->count, p->data);
}

int RFID_18K6CTagReadTID(uint32_t h, struct direct *p)
{
	SINGULATE(h, p->access);
	return load(t, TID, p->offset, p->count, p->data);
}

int RFID_18K6CTagReadPC(uint32_t h, struct word *p)
{
	SINGULATE(h, p->access);
	return load(t, EPC, 1, 1, &p->value);
}

int RFID_18K6CTagWritePC(uint32_t h, const struct word *p)
{
	SINGULATE(h, p->access);
	return store(t, EPC, 1, 1, &p->value);
}

int RFID_18K6CTagReadAccPwd(uint32_t h, struct password *p)
{
	SINGULATE(h, p->access);
	p->value = password(t, 2);
	return OK;
}

int RFID_18K6CTagReadKillPwd(uint32_t h, struct password *p)
{
	SINGULATE(h, p->access);
	p->value = password(t, 0);
	return OK;
}

int RFID_18K6CTagWriteAccPwd(uint32_t h, const struct password *p)
{
	SINGULATE(h, p->access);
	return storePassword(t, 2, p->value);
}

int RFID_18K6CTagWriteKillPwd(uint32_t h, const struct password *p)
{
	SINGULATE(h, p->access);
	return storePassword(t, 0, p->value);
}

int RFID_18K6CTagWriteEPC(uint32_t h, const struct header *p)
{
	SINGULATE(h, p->access);
	if (p->length < sizeof *p + 2 * p->count)
		return INVALID_PARAMETER;
	return store(t, EPC, 2 + p->offset, p->count, (const uint16_t *)(p + 1));
}

int RFID_18K6CTagReadUser(uint32_t h, const struct user *p)
{
	SINGULATE(h, p->h.access);
	return load(t, USER, p->h.offset, p->h.count, p->data);
}

int RFID_18K6CTagWriteUser(uint32_t h, const struct user *p)
{
	SINGULATE(h, p->h.access);
	return store(t, USER, p->h.offset, p->h.count, p->data);
}

int RFID_18K6CTagRawLock(uint32_t h, const struct lock *p)
{
	return lock(h, p);
}

int RFID_18K6CTagRawKill(uint32_t h, const struct kill *p)
{
	return kill(h, p);
}

int RFID_18K6CTagBlockPermalock(uint32_t h, const struct blocklock *p)
{
	SINGULATE(h, p->access);
	return permalock(t, p->set, p->offset, p->count, p->mask);
}

/* Search any and ranging: length, flags, a 2-byte stop count, then the callback at offset 10. */
int RFID_18K6CTagSearchAny(uint32_t h, const uint8_t *p)
{
	callback cb;
	uint16_t stop;
	memcpy(&stop, p + 8, 2);
	memcpy(&cb, p + 10, sizeof cb);
	return report(h, cb, stop);
}

int RFID_18K6CTagRanging(uint32_t h, const uint8_t *p)
{
	return RFID_18K6CTagSearchAny(h, p);
}

/* Search one: length, the average-RSSI flag, then the callback; it reports the one tag. */
int RFID_18K6CTagSearchOne(uint32_t h, const uint8_t *p)
{
	callback cb;
	memcpy(&cb, p + 8, sizeof cb);
	return report(h, cb, 1);
}
