/* Plain stand-in for the volume renderer's cache calls (VR2_Win32_Release.DLL and
   VR2_x64_Release.DLL), for Mono on Linux: the renderer is not here, so it holds no caches. */
short VR_free_cache_pool_x86(int cache_id) { (void)cache_id; return 0; }
void VR_free_all_caches_x86(void) { }
int VR_cache_pools_count_x86(void) { return 0; }
int VR_bytes_in_all_cache_pools_x86(void) { return 0; }
short VR_free_cache_pool_x64(int cache_id) { (void)cache_id; return 0; }
void VR_free_all_caches_x64(void) { }
int VR_cache_pools_count_x64(void) { return 0; }
int VR_bytes_in_all_cache_pools_x64(void) { return 0; }
