/*
 * Stand-in for the native KNX driver library and for the KNX interfaces, bus and devices behind
 * it; the real library and hardware can't be had here. Built with gcc into libkdrive.so, it exports
 * the functions the bindings' DllImports name. Each access port has its own USB interface, IP
 * interface (four tunnelling slots) and bus with two devices, 1.1.1 and 1.1.2, each with 512 bytes of
 * memory: 0x0060 bit 0 is the programming mode, 0x0117/0x0118 the individual address.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <arpa/inet.h>

enum {
	OK = 0, ERR_USB_NOT_FOUND, ERR_ALREADY_OPEN, ERR_NOT_OPEN, ERR_INVALID_ADDRESS, ERR_NO_SLOT,
	ERR_NO_KEYRING, ERR_PORT_NOT_FOUND, ERR_KEYRING_NOT_FOUND, ERR_CALLBACK_NOT_FOUND,
	ERR_TOO_MANY_CALLBACKS, ERR_SP_NOT_FOUND, ERR_NO_RESPONSE, ERR_MEMORY_RANGE, ERR_NONE_IN_PROG_MODE,
	ERR_TOO_MANY_IN_PROG_MODE, ERR_DPT_LENGTH, ERR_COUNT
};

static const char *messages[ERR_COUNT] = {
	"success", "USB interface not found", "access port already open", "access port not open",
	"invalid IP address", "no free tunnelling slot with the requested individual address",
	"secured routing needs a keyring", "access port not found", "keyring not found",
	"telegram callback not found", "too many telegram callbacks", "service port not found",
	"no response from the device", "memory address out of range", "no device in programming mode",
	"more than one device in programming mode", "DPT-11 data needs 3 bytes"
};

enum { EVENT_OPENING = 1, EVENT_OPENED, EVENT_CLOSING, EVENT_CLOSED };
enum { PORTS = 32, SERVICE_PORTS = 32, CALLBACKS = 8, SLOTS = 4, DEVICES = 2, MEMORY = 512 };
enum { PROG_MODE = 0x0060, ADDRESS = 0x0117, IP_INTERFACE_ADDRESS = 0x11F0 };

typedef void (*telegram_callback)(const uint8_t *telegram, uint32_t length);
typedef void (*event_callback)(int32_t ap, uint32_t e, void *user_data);

struct access_port {
	bool used, open, trace, queue;
	int slot; /* the tunnelling slot this port's tunnel holds, or -1 */
	uint16_t ind_addr, tunnel_ind_addr, requested_ia;
	uint8_t user_id;
	event_callback event;
	void *event_data;
	telegram_callback callbacks[CALLBACKS];
	uint32_t keys[CALLBACKS], next_key;
	uint8_t memory[DEVICES][MEMORY];
};

struct service_port {
	bool used, co, ext_memory;
	int32_t ap;
	uint32_t timeout, max_apdu;
};

static struct access_port ports[PORTS];
static struct service_port service_ports[SERVICE_PORTS + 1];

static struct access_port *port(int32_t ap)
{
	return ap >= 0 && ap < PORTS && ports[ap].used ? &ports[ap] : NULL;
}

static void raise_event(int32_t ap, uint32_t e)
{
	if (ports[ap].event)
		ports[ap].event(ap, e, ports[ap].event_data);
}

static void trace(struct access_port *p, const char *direction, const uint8_t *frame, int length)
{
	if (!p->trace)
		return;
	printf("%s", direction);
	for (int i = 0; i < length; i++)
		printf(" %02X", frame[i]);
	printf("\n");
	fflush(stdout);
}

static uint16_t slot_address(int slot)
{
	return IP_INTERFACE_ADDRESS + 1 + slot;
}

static bool valid_ip(const char *address)
{
	struct in_addr parsed;
	return address && inet_pton(AF_INET, address, &parsed) == 1;
}

static int32_t opened(int32_t ap)
{
	ports[ap].open = true;
	raise_event(ap, EVENT_OPENING);
	raise_event(ap, EVENT_OPENED);
	return OK;
}

void kdrive_get_error_message(int32_t e, char *str, uint32_t len)
{
	const char *text = e >= 0 && e < ERR_COUNT ? messages[e] : "unknown error";
	if (len > 0)
		snprintf(str, len, "%s", text);
}

int32_t kdrive_ap_create(void)
{
	for (int32_t ap = 0; ap < PORTS; ap++) {
		if (!ports[ap].used) {
			struct access_port *p = &ports[ap];
			memset(p, 0, sizeof *p);
			p->used = true;
			p->slot = -1;
			p->next_key = 1;
			for (int d = 0; d < DEVICES; d++) {
				p->memory[d][ADDRESS] = 0x11;
				p->memory[d][ADDRESS + 1] = 0x01 + d;
			}
			return ap;
		}
	}
	return -1;
}

int32_t kdrive_ap_release(int32_t ap)
{
	struct access_port *p = port(ap);
	if (!p)
		return ERR_PORT_NOT_FOUND;
	p->used = false;
	return OK;
}

void kdrive_set_event_callback(int32_t ap, event_callback callback, void *user_data)
{
	struct access_port *p = port(ap);
	if (p) {
		p->event = callback;
		p->event_data = user_data;
	}
}

uint32_t kdrive_ap_enum_usb(int32_t ap)
{
	return port(ap) ? 1 : 0;
}

int32_t kdrive_ap_open_usb(int32_t ap, uint32_t iface)
{
	struct access_port *p = port(ap);
	if (!p)
		return ERR_PORT_NOT_FOUND;
	if (p->open)
		return ERR_ALREADY_OPEN;
	if (iface >= kdrive_ap_enum_usb(ap))
		return ERR_USB_NOT_FOUND;
	return opened(ap);
}

int32_t kdrive_ap_open_ip(int32_t ap, const char *address, uint16_t port_number)
{
	struct access_port *p = port(ap);
	(void)port_number;
	if (!p)
		return ERR_PORT_NOT_FOUND;
	if (p->open)
		return ERR_ALREADY_OPEN;
	if (!valid_ip(address))
		return ERR_INVALID_ADDRESS;
	int slot = 0;
	if (p->requested_ia) {
		for (slot = 0; slot < SLOTS && slot_address(slot) != p->requested_ia; slot++)
			;
		if (slot == SLOTS)
			return ERR_NO_SLOT;
	}
	p->slot = slot;
	return opened(ap);
}

int32_t kdrive_ap_open_ip_rout(int32_t ap, const char *multicast, const char *iface, bool secured)
{
	struct access_port *p = port(ap);
	(void)multicast; /* null means 224.0.23.12; the stand-in's bus is the same for every group */
	(void)iface;
	if (!p)
		return ERR_PORT_NOT_FOUND;
	if (p->open)
		return ERR_ALREADY_OPEN;
	if (secured) /* set_keyring accepts no keyring but "none", so no port holds one */
		return ERR_NO_KEYRING;
	return opened(ap);
}

int32_t kdrive_ap_close(int32_t ap)
{
	struct access_port *p = port(ap);
	if (!p)
		return ERR_PORT_NOT_FOUND;
	if (!p->open)
		return ERR_NOT_OPEN;
	raise_event(ap, EVENT_CLOSING);
	p->open = false;
	p->slot = -1;
	raise_event(ap, EVENT_CLOSED);
	return OK;
}

bool kdrive_ap_is_open(int32_t ap)
{
	struct access_port *p = port(ap);
	return p && p->open;
}

int32_t kdrive_ap_set_keyring(int32_t ap, int32_t keyring)
{
	if (!port(ap))
		return ERR_PORT_NOT_FOUND;
	return keyring == -1 ? OK : ERR_KEYRING_NOT_FOUND;
}

int32_t kdrive_keyring_remove(int32_t keyring)
{
	(void)keyring;
	return ERR_KEYRING_NOT_FOUND;
}

/* Kept as given; an address of 0 means none was set. */
#define SETTER(name, type, field)                     \
	int32_t name(int32_t ap, type value)              \
	{                                                 \
		struct access_port *p = port(ap);             \
		if (!p)                                       \
			return ERR_PORT_NOT_FOUND;                \
		p->field = value;                             \
		return OK;                                    \
	}

SETTER(kdrive_ap_set_ind_addr, uint16_t, ind_addr)
SETTER(kdrive_ap_set_tunnel_ind_addr, uint16_t, tunnel_ind_addr)
SETTER(kdrive_ap_set_ip_tunn_user_id, uint8_t, user_id)
SETTER(kdrive_ap_set_ip_tunn_requested_ia, uint16_t, requested_ia)
SETTER(kdrive_ap_enable_queue, bool, queue)

static int32_t set_trace(int32_t ap, bool on)
{
	struct access_port *p = port(ap);
	if (!p)
		return ERR_PORT_NOT_FOUND;
	p->trace = on;
	return OK;
}

int32_t kdrive_ap_packet_trace_connect(int32_t ap)
{
	return set_trace(ap, true);
}

int32_t kdrive_ap_packet_trace_disconnect(int32_t ap)
{
	return set_trace(ap, false);
}

int32_t kdrive_ap_register_telegram_callback(int32_t ap, telegram_callback callback, uint32_t *key)
{
	struct access_port *p = port(ap);
	if (!p)
		return ERR_PORT_NOT_FOUND;
	for (int i = 0; i < CALLBACKS; i++) {
		if (!p->keys[i]) {
			p->callbacks[i] = callback;
			*key = p->keys[i] = p->next_key++;
			return OK;
		}
	}
	return ERR_TOO_MANY_CALLBACKS;
}

int32_t kdrive_ap_remove_telegram_callback(int32_t ap, uint32_t key)
{
	struct access_port *p = port(ap);
	if (!p)
		return ERR_PORT_NOT_FOUND;
	for (int i = 0; i < CALLBACKS; i++) {
		if (key && p->keys[i] == key) {
			p->keys[i] = 0;
			return OK;
		}
	}
	return ERR_CALLBACK_NOT_FOUND;
}

int32_t kdrive_ap_group_read(int32_t ap, uint16_t address)
{
	struct access_port *p = port(ap);
	if (!p)
		return ERR_PORT_NOT_FOUND;
	if (!p->open)
		return ERR_NOT_OPEN;
	uint16_t source = p->ind_addr;
	if (p->slot >= 0)
		source = p->tunnel_ind_addr ? p->tunnel_ind_addr : slot_address(p->slot);
	/* cEMI L_Data.req: message code, no additional info, control, source, destination, length,
	 * TPCI/APCI group value read */
	uint8_t frame[11] = { 0x11, 0x00, 0xBC, 0xE0, source >> 8, source & 0xFF, address >> 8,
		address & 0xFF, 0x01, 0x00, 0x00 };
	trace(p, "tx", frame, sizeof frame);
	frame[0] = 0x2E; /* L_Data.con */
	trace(p, "rx", frame, sizeof frame);
	for (int i = 0; i < CALLBACKS; i++) {
		if (p->keys[i])
			p->callbacks[i](frame, sizeof frame);
	}
	return OK;
}

struct ip_device_info {
	char ip_address[16];
	char interface_address[16];
	char device_name[32];
	uint16_t individual_address;
	uint8_t mac_address[6];
	uint8_t serial_number[6];
	uint8_t prog_mode, security_supported, tunnelling_secure, management_secure;
	uint16_t slot_address[8];
	uint16_t slot_status[8];
	uint32_t slot_count;
};

int32_t kdrive_ap_read_ip_device_info(int32_t ap, const char *address, uint16_t port_number,
	const char *iface, struct ip_device_info *info)
{
	static const uint8_t mac[6] = { 0x02, 0x00, 0x00, 0x00, 0x11, 0xF0 };
	static const uint8_t serial[6] = { 0x00, 0xFA, 0x00, 0x00, 0x11, 0xF0 };
	struct access_port *p = port(ap);
	(void)port_number;
	if (!p)
		return ERR_PORT_NOT_FOUND;
	if (!valid_ip(address))
		return ERR_INVALID_ADDRESS;
	memset(info, 0, sizeof *info);
	snprintf(info->ip_address, sizeof info->ip_address, "%s", address);
	snprintf(info->interface_address, sizeof info->interface_address, "%s", iface ? iface : "");
	snprintf(info->device_name, sizeof info->device_name, "%s", "KNX IP interface stand-in");
	info->individual_address = IP_INTERFACE_ADDRESS;
	memcpy(info->mac_address, mac, sizeof mac);
	memcpy(info->serial_number, serial, sizeof serial);
	info->slot_count = SLOTS;
	for (int slot = 0; slot < SLOTS; slot++) {
		info->slot_address[slot] = slot_address(slot);
		info->slot_status[slot] = (p->slot == slot ? 0 : 1) | 2 | 4;
	}
	return OK;
}

/* Service ports and the bus */

static struct service_port *service_port(int32_t sp)
{
	return sp > 0 && sp <= SERVICE_PORTS && service_ports[sp].used ? &service_ports[sp] : NULL;
}

int32_t kdrive_sp_create(int32_t ap)
{
	if (!port(ap))
		return -1;
	for (int32_t sp = 1; sp <= SERVICE_PORTS; sp++) {
		if (!service_ports[sp].used) {
			memset(&service_ports[sp], 0, sizeof service_ports[sp]);
			service_ports[sp].used = true;
			service_ports[sp].ap = ap;
			return sp;
		}
	}
	return -1;
}

int32_t kdrive_sp_release(int32_t sp)
{
	struct service_port *s = service_port(sp);
	if (!s)
		return ERR_SP_NOT_FOUND;
	s->used = false;
	return OK;
}

#define SP_SETTER(name, type, field)                  \
	int32_t name(int32_t sp, type value)              \
	{                                                 \
		struct service_port *s = service_port(sp);    \
		if (!s)                                       \
			return ERR_SP_NOT_FOUND;                  \
		s->field = value;                             \
		return OK;                                    \
	}

SP_SETTER(kdrive_sp_set_response_timeout, uint32_t, timeout)
SP_SETTER(kdrive_sp_set_co, bool, co)
SP_SETTER(kdrive_sp_set_max_apdu_length, uint32_t, max_apdu)
SP_SETTER(kdrive_sp_set_ext_memory_services_used, bool, ext_memory)

bool kdrive_sp_is_co(int32_t sp)
{
	struct service_port *s = service_port(sp);
	return s && s->co;
}

/* The bus of the service port's access port, which must be open; 0 on success. */
static int32_t bus(int32_t sp, struct access_port **p)
{
	struct service_port *s = service_port(sp);
	if (!s)
		return ERR_SP_NOT_FOUND;
	*p = port(s->ap);
	if (!*p)
		return ERR_PORT_NOT_FOUND;
	return (*p)->open ? OK : ERR_NOT_OPEN;
}

/* The memory of the device that answers to address, through *memory; 0 on success. */
static int32_t device(int32_t sp, uint16_t address, uint8_t **memory)
{
	struct access_port *p;
	int32_t result = bus(sp, &p);
	if (result)
		return result;
	for (int d = 0; d < DEVICES; d++) {
		uint8_t *m = p->memory[d];
		if ((m[ADDRESS] << 8 | m[ADDRESS + 1]) == address) {
			*memory = m;
			return OK;
		}
	}
	return ERR_NO_RESPONSE;
}

static int32_t prog_mode(int32_t sp, uint16_t address, bool enable)
{
	uint8_t *memory;
	int32_t result = device(sp, address, &memory);
	if (result)
		return result;
	memory[PROG_MODE] = enable ? memory[PROG_MODE] | 1 : memory[PROG_MODE] & ~1;
	return OK;
}

int32_t kdrive_sp_switch_prog_mode(int32_t sp, uint16_t address, bool enable)
{
	return prog_mode(sp, address, enable);
}

int32_t kdrive_sp_switch_prog_mode_mask_based(int32_t sp, uint16_t address, uint16_t mask_version, bool enable)
{
	(void)mask_version;
	return prog_mode(sp, address, enable);
}

int32_t kdrive_sp_switch_prog_mode_property_based(int32_t sp, uint16_t address, bool enable)
{
	return prog_mode(sp, address, enable);
}

int32_t kdrive_sp_switch_prog_mode_memory_mapped(int32_t sp, uint16_t address, bool enable)
{
	return prog_mode(sp, address, enable);
}

int32_t kdrive_sp_restart_device_type0(int32_t sp, uint16_t address)
{
	return prog_mode(sp, address, false);
}

int32_t kdrive_sp_memory_read(int32_t sp, uint16_t address, uint16_t memory_address, uint8_t *data, uint32_t length)
{
	uint8_t *memory;
	int32_t result = device(sp, address, &memory);
	if (result)
		return result;
	if ((uint32_t)memory_address + length > MEMORY)
		return ERR_MEMORY_RANGE;
	memcpy(data, memory + memory_address, length);
	return OK;
}

int32_t kdrive_sp_ind_addr_prog_mode_write(int32_t sp, uint16_t address)
{
	struct access_port *p;
	uint8_t *found = NULL;
	int32_t result = bus(sp, &p);
	if (result)
		return result;
	for (int d = 0; d < DEVICES; d++) {
		if (p->memory[d][PROG_MODE] & 1) {
			if (found)
				return ERR_TOO_MANY_IN_PROG_MODE;
			found = p->memory[d];
		}
	}
	if (!found)
		return ERR_NONE_IN_PROG_MODE;
	found[ADDRESS] = address >> 8;
	found[ADDRESS + 1] = address & 0xFF;
	return OK;
}

/* Datapoints */

int32_t kdrive_dpt_decode_dpt11(const uint8_t *data, uint32_t length, int32_t *year, int32_t *month, int32_t *day)
{
	if (length < 3)
		return ERR_DPT_LENGTH;
	*day = data[0] & 0x1F;
	*month = data[1] & 0x0F;
	*year = (data[2] & 0x7F) + ((data[2] & 0x7F) < 90 ? 2000 : 1900);
	return OK;
}
