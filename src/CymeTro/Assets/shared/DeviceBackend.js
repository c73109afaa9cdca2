// The page's side of the bridge to the device: one method a page-to-device command of DeviceMessages.cs.
const $deviceBackend = {
    async sendMessage(request) {
        const reply = await fetch('/request', { method: 'POST', body: JSON.stringify({ data: request }) });
        return (await reply.json()).data;
    },
    hello() { return this.sendMessage({ command: 'hello' }); },
    getUrl() { return this.sendMessage({ command: 'getUrl' }); },
    setUrl(url) { return this.sendMessage({ command: 'setUrl', url }); },
    dialPhone(number) { return this.sendMessage({ command: 'dialPhone', number }); },
    saveSerializedPersistentData(json) { return this.sendMessage({ command: 'saveSerializedPersistentData', json }); },
    setTheme(isDark, statusBarColor) { return this.sendMessage({ command: 'setTheme', isDark, statusBarColor }); },
};
