/* Test double for the tests only: the proxy resolver that the client's REST layer calls in the native
   audio library. Every address goes direct (the buffer keeps the scheme the caller put there, 0 = direct)
   unless a test has set a proxy with test_set_proxy (an empty server goes direct again). */
#include <string.h>

struct proxy_param { const char *server; unsigned short port; int scheme; const char *username; const char *password; };
static char proxy_server[256];
static unsigned short proxy_port;

void test_set_proxy(const char *server, unsigned short port) { strncpy(proxy_server, server, sizeof proxy_server - 1); proxy_port = port; }
int set_proxy_logger(void *log_callback, void *log_callback_ctx) { return 0; }
int proxy_params_for_url_win32(const void *url, void *params)
{
    struct proxy_param *p = params;
    if (proxy_server[0]) { p->server = proxy_server; p->port = proxy_port; p->scheme = 3; /* HTTP */ }
    return 0;
}
void proxy_params_free_win32(void *params) { }
