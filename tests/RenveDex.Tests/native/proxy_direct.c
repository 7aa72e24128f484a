/* Test double for the tests only: the proxy resolver that the client's REST layer calls in the native
   audio library. Every address goes direct (the buffer keeps the scheme the caller put there, 0 = direct). */
int set_proxy_logger(void *log_callback, void *log_callback_ctx) { return 0; }
int proxy_params_for_url_win32(const void *url, void *params) { return 0; }
void proxy_params_free_win32(void *params) { }
